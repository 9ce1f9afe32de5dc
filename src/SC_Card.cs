/*
 * Card data nested inside match messages, marked so Parse can decode it.
 */
#region Struct

[C2SMessage]
public class CardInfo
{
	public int id;
	public int color;
	public int number;
	public string skill;
}

[C2SMessage]
public class CardCanPlay
{
	public int cardId;
	public int[] validField;
}

#endregion
