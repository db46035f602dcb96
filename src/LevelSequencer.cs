/// <summary>
/// Running totals of turns, undos and hints: UpdateScore adds one batch of counts to them, and
/// Reset sets all three back to zero.
/// </summary>
public static class LevelSequencer
{
    public static int turnCount;
    public static int undoCount;
    public static int hintCount;

    public static void UpdateScore(int turnCount, int undoCount, int hintCount)
    {
        LevelSequencer.turnCount += turnCount;
        LevelSequencer.undoCount += undoCount;
        LevelSequencer.hintCount += hintCount;
    }

    public static void Reset()
    {
        turnCount = undoCount = hintCount = 0;
    }
}
