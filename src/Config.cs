/// <summary>
/// Holds the server address, read from SERVER_HOST when that is set, the port, and a rich-text
/// star.
/// </summary>
public static class Config
{
    public static readonly string serverHost = System.Environment.GetEnvironmentVariable("SERVER_HOST") ?? "203.0.113.10";
    public const int serverPort = 2333;

    public const string starText = "<color=yellow>★</color>";
}
