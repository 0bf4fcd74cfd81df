/// <summary>
/// Game screen states, with Unknown as the default zero value.
/// </summary>
public enum GameMode
{
    Unknown,
    Lobby,
    InGame,
    Result,
}
