/// <summary>
/// The modes a game can run in: Standard or Zen.
/// </summary>
public enum GameModes
{
    Standard,
    Zen
}
