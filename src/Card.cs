/// <summary>
/// Two enums: card colours and the three places a card can be.
/// </summary>
public enum CardColor
{
    Red, Green, Blue
}

public enum CardStateType
{
    Hand,
    Field,
    Discard
}
