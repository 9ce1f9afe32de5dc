/// <summary>
/// Server-to-client message carrying error text, which Launch shows to the player.
/// </summary>
[S2CMessage]
public class SeverError {
	public string error;
}
