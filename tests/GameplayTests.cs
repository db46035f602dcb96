/*
 * Plays the game end to end through the GameTest helpers. Each test seeds saved progress by
 * marking levels solved, builds the scene and advances game time with Run. It feeds mouse presses
 * at screen points, then checks piece rotations, the turn counter text, saved progress, the camera
 * rig, screens and the analytics lines printed to the console. Start runs a fresh game through its
 * intro but leaves a saved one on its menu, and Resume taps that menu away. Checks only hold once
 * enough game time has run for transitions and settling to end.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameplayTests : GameTest
{
    /// <summary>
    /// Per-frame drag steps: with 11 frames a drag covers 220 pixels, with 7 frames 140.
    /// </summary>
    private static readonly Vector2 right = new Vector2(20, 0), left = new Vector2(-20, 0);

    [Fact]
    public void FreshGameLoadsFadesIntoTheIntroAndPlaysLevel1()
    {
        Scene.Build();
        // A twentieth of a second in, the loading screen is still up; three seconds later it is
        // gone while the rig is still behind its resting z of -12.
        Run(0.05f);
        Assert.True(Screens.loading.activeSelf);
        Run(3f);
        Assert.False(Screens.loading.activeSelf);
        Assert.True(Rig.position.z < -13f);
        // Ten more seconds make the 13 that Start waits for a fresh game, so the fade is clear and
        // the rig rests at (0, 0, -12).
        Run(10f);
        Assert.Equal(0f, Screens.fade.material.color.a);
        Assert.Equal(new Vector3(0, 0, -12), Rig.position);
        // The intro's light ends on Chapter1's colour: the probes' first coefficient is scaled by its red.
        Assert.Equal(1f * 3.5449078f * 0.5f, LightmapSettings.lightProbes.coefficients[0], 1);
        Assert.Equal(4f, LightmapSettings.lightProbes.coefficients[3]);
        var level = Level("Level1");
        var scrambled = Rotations(level);
        // A 220 pixel drag left from the top left piece's front face must change the scrambled
        // rotations.
        Drag(OnScreen(level), left, 11);
        Assert.False(Same(scrambled, Rotations(level)));
    }

    [Fact]
    public void SavedGameShowsTheMenuAndATapResumesPlay()
    {
        Start("Level1");
        // A saved game waits on its menu with transitions off until the tap at (400, 550) and four
        // seconds of play.
        Assert.False(Screens.canTransition);
        Assert.Equal(0f, Screens.fade.material.color.a);
        Tap(new Vector2(400, 550));
        Run(4f);
        Assert.True(Screens.canTransition);
        // Level2 is the next unsolved level, with none of its three turns used.
        Assert.Equal("0/3", Fraction(Level("Level2")));
    }

    [Fact]
    public void DragTurnsARowSnappedAndRecorded()
    {
        Resume("Level1");
        var level = Level("Level2");
        // A 140 pixel drag still leaves every piece on quarter-turn steps, counts one of three
        // turns and marks only the first turn widget Used.
        Drag(OnScreen(level), right, 7);
        Assert.All(Rotations(level), r => Assert.True(OnSteps(r)));
        Assert.Equal("1/3", Fraction(level));
        Assert.Equal(new[] { TurnStates.Used, TurnStates.Unused, TurnStates.Unused }, level.GetComponentsInChildren<TurnBehaviour>().Select(t => t.state));
        // A quick first move onto the piece below leaves the touched piece, yet the column turns about X.
        var turned = Rotations(level);
        // Five frames of 40 pixels down drag 200 pixels vertically from the same point.
        Drag(OnScreen(level), new Vector2(0, -40), 5);
        Assert.Equal("2/3", Fraction(level));
        // after times the inverse of before is each piece's own turn; y and z summing below 0.01
        // leaves only x and w, a turn about X alone.
        Assert.All(Rotations(level).Zip(turned, (after, before) => after * Quaternion.Inverse(before)), r => Assert.True(Mathf.Abs(r.y) + Mathf.Abs(r.z) < 0.01f));
    }

    [Fact]
    public void SolvingALevelSavesItReportsItShowsItsSceneryAndEnablesTheNext()
    {
        Start();
        // One 220 pixel drag right solves Level1 from its fixed scramble: the solve is saved,
        // printed as an analytics line, adds one scenery child under Garden and opens Level2 with
        // no turns used.
        Drag(OnScreen(Level("Level1")), right, 11);
        Assert.True(Levels.IsSolved("Level1"));
        Assert.Contains("GA Level:Completed:Level1", output.ToString());
        Assert.Equal(1, GameObject.Find("Garden").transform.childCount);
        Assert.Equal("0/3", Fraction(Level("Level2")));
    }

    [Fact]
    public void TouchingAUsedTurnOrTheFractionUndoesTurns()
    {
        Resume("Level1");
        var level = Level("Level2");
        var scrambled = Rotations(level);
        // Two turns; the fraction undoes the latest, then the first used turn widget undoes the
        // rest, restoring the scramble.
        Drag(OnScreen(level), right, 11);
        Drag(OnScreen(level), right, 11);
        Assert.Equal("2/3", Fraction(level));
        Tap(OnScreen(level.GetComponentInChildren<FractionBehaviour>()));
        Assert.Equal("1/3", Fraction(level));
        Tap(OnScreen(level.GetComponentsInChildren<TurnBehaviour>()[0]));
        Assert.Equal("0/3", Fraction(level));
        Assert.True(Same(scrambled, Rotations(level)));
    }

    [Fact]
    public void HintUndoesTheTurnsAndReplaysTheScrambleBackwardsButItsLastMove()
    {
        Resume("Level1");
        var level = Level("Level2");
        var expected = Rotations(level);
        // The expected end state is the scramble with its last move reversed on the pieces that
        // move's slice lists.
        var last = level.initialRotationState.Last();
        foreach (var index in last.slice)
        {
            expected[index] = Quaternion.Inverse(last.targetRotation) * expected[index];
        }
        Drag(OnScreen(level), right, 11);
        // Turn, undo, turn again, so the hint has a player turn to undo; the extra two seconds let
        // its replay finish.
        Tap(OnScreen(level.GetComponentInChildren<FractionBehaviour>()));
        Drag(OnScreen(level), right, 11);
        Tap(OnScreen(level.GetComponentInChildren<HintBehaviour>()));
        Run(2f);
        Assert.True(Same(expected, Rotations(level)));
    }

    [Fact]
    public void DragWithEveryTurnSpentWarnsAndSpringsBack()
    {
        Start();
        var level = Level("Level1");
        var effects = Camera.main.GetComponent<PostEffects>();
        // Read once before the drag: the stub renderer makes its own material copy on first read,
        // so this reference keeps tracking the widget's colour.
        var turn = level.GetComponentInChildren<TurnBehaviour>().GetComponent<Renderer>().material;
        Drag(OnScreen(level), left, 11);
        var turned = Rotations(level);
        // Level1's turn is spent, so a 3600 pixel drag over 18 frames must warn through stronger
        // post effects and a red turn widget instead of turning the row.
        Press(OnScreen(level), true);
        for (var i = 1; i <= 18; i++)
        {
            Press(OnScreen(level) + new Vector2(200, 0) * i, true);
        }
        Run(0.5f);
        Assert.True(effects.aberration > 100f && effects.vignetting > 2f);
        Assert.Equal(Color.red, turn.color);
        // Lifting where the drag ended lets the row spring back, clears the red and leaves the
        // level unsolved.
        Press(OnScreen(level) + new Vector2(3600, 0), false);
        Run(2f);
        Assert.True(Same(turned, Rotations(level)));
        Assert.NotEqual(Color.red, turn.color);
        Assert.False(Levels.IsSolved("Level1"));
    }

    [Fact]
    public void RescrambleRebuildsTheLevelAndBackShowsTheChapterScreenUntilATap()
    {
        Resume("Level1");
        var gui = GameObject.Find("LevelGui").GetComponent<LevelGuiBehaviour>();
        var level = Level("Level2");
        Drag(OnScreen(level), right, 11);
        // The rescramble button, hit on the GUI camera, rebuilds Level2 as a new object with its
        // turns reset.
        Tap(OnScreen(gui.rescrambleButton, gui.camera));
        Assert.False(Level("Level2") == level);
        Assert.Equal("0/3", Fraction(Level("Level2")));
        // The chapter button leaves play; only the menu tap and four seconds bring the rig back.
        Tap(OnScreen(gui.chapterButton, gui.camera));
        Assert.False(Screens.canTransition);
        Assert.NotEqual(new Vector3(0, 0, -12), Rig.position);
        Tap(new Vector2(400, 550));
        Run(4f);
        Assert.True(Screens.canTransition);
        Assert.Equal(new Vector3(0, 0, -12), Rig.position);
        Solve(Level("Level2"));
        // Solving after the rebuild must print the chapter's completion exactly once.
        Assert.Single(output.ToString().Split('\n'), l => l.Contains("GA Chapter:Completed:Chapter1"));
    }

    [Fact]
    public void TheLastLevelEndsTheChapterAndATapStartsTheNext()
    {
        Resume("Level1");
        // Level2 is Chapter1's last level: solving it ends the chapter and puts a Chapter2 texture
        // in either of the room's two slots, one of which may be empty.
        Solve(Level("Level2"));
        Assert.Contains("GA Chapter:Completed:Chapter1", output.ToString());
        Assert.Equal("Chapter1", Screens.title.text);
        var room = GameObject.Find("Room").renderer.material;
        Assert.Contains("Chapter2", new[] { room.GetTexture("_MainTex"), room.GetTexture("_Texture2") }.Select(t => t?.name));
        // The tap starts Chapter2, whose first level is Level3 with two turns.
        Tap(new Vector2(400, 550));
        Assert.Contains("StartChapter: Chapter2", output.ToString());
        Assert.Equal("0/2", Fraction(Level("Level3")));
        Assert.True(Screens.canTransition);
    }

    [Fact]
    public void TheLastChapterEndsTheGame()
    {
        Resume("Level1", "Level2", "Level3");
        // Taken before solving so the set's drop below y -10 can be checked after the ending's six
        // seconds.
        var set = Level("Level4").GetComponentInChildren<SetBehaviour>().transform;
        Solve(Level("Level4"));
        Assert.Contains("GA Game:Completed", output.ToString());
        Run(6f);
        var room = GameObject.Find("Room").renderer.material;
        Assert.Contains("RoomRestored", new[] { room.GetTexture("_MainTex"), room.GetTexture("_Texture2") }.Select(t => t?.name));
        Assert.True(set.position.y < -10f);
        Assert.Equal("Credits", Screens.title.text);
        Assert.Equal(0.5f, room.GetColor("_Tint").g, 2);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StartingAFinishedGameAgainPlaysChapter1FromItsIntro(bool hardReset)
    {
        // Written before Start into the same prefs file; only a hard reset is expected to remove
        // it along with the progress.
        PlayerPrefs.SetInt("Other", 1);
        Start("Level1", "Level2", "Level3", "Level4");
        GameObject.Find("GameController").GetComponent<GameController>().hardReset = hardReset;
        Tap(new Vector2(400, 550));
        // A second in, the rig is back behind z -13 as in a fresh intro; eleven more seconds bring
        // it to rest.
        Run(1f);
        Assert.False(Levels.IsSolved("Level1"));
        Assert.Equal(!hardReset, PlayerPrefs.HasKey("Other"));
        Assert.True(Rig.position.z < -13f);
        Run(11f);
        Assert.Equal(new Vector3(0, 0, -12), Rig.position);
        var level = Level("Level1");
        Drag(OnScreen(level), right, 11);
        Assert.True(Levels.IsSolved("Level1"));
    }

    [Fact]
    public void DragOnEmptySpaceAndTwistSpinTheSetAndUndoEasesItBack()
    {
        Resume("Level1");
        var level = Level("Level2");
        var set = level.GetComponentInChildren<SetBehaviour>().transform;
        Drag(OnScreen(level), right, 11);
        // The twist turns the set over 5 degrees while its forward stays along Z to three
        // decimals, a spin about the view axis; a 60 pixel drag on empty space then tilts it off
        // Z.
        Program.Twist(new Vector2(400, 100), 50, 60);
        Run(1f);
        Assert.True(Quaternion.Angle(Quaternion.identity, set.localRotation) > 5f);
        Assert.Equal(1f, Vector3.Dot(set.forward, Vector3.forward), 3);
        Drag(new Vector2(400, 100), right, 3);
        Assert.True(Vector3.Dot(set.forward, Vector3.forward) < 0.99f);
        // Undoing the turn through the fraction also eases the set back to no rotation.
        Tap(OnScreen(level.GetComponentInChildren<FractionBehaviour>()));
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, set.localRotation));
    }

    [Fact]
    public void ZenModeSolvesWithoutTurnLimitsAndReportsZenEvents()
    {
        PlayerPrefs.SetInt("GameMode", (int)GameModes.Zen);
        Start();
        var level = Level("Level1");
        // Three left turns reach what one right turn solves in the solving test, and the analytics
        // record three rotations.
        for (var i = 0; i < 3; i++)
        {
            Drag(OnScreen(level), left, 11);
        }
        Assert.True(Levels.IsSolved("Level1"));
        Assert.Contains("GA Level:Zen:Rotations:Level1 3", output.ToString());
        Assert.Contains("GA Level:Zen:Completed:Level1", output.ToString());
    }

    [Fact]
    public void RandomScramblesDifferFromSolvedAndKeepToStepsFixedOnesApplyAsGiven()
    {
        Scene.Build();
        // A fifth of a second is enough for every level to be built and scrambled.
        Run(0.2f);
        foreach (var name in new[] { "Level3", "Level4" })
        {
            var level = Level(name);
            var states = level.initialRotationState;
            // One scramble state per allowed turn, and no two consecutive states share an axis.
            Assert.Equal(level.turnCount, states.Length);
            Assert.All(states.Skip(1).Zip(states, (next, previous) => next.axis != previous.axis), Assert.True);
            var rotations = Rotations(level);
            // Some piece differs from the first by over a degree, so the pieces do not share one
            // rotation; all still sit on quarter-turn steps.
            Assert.Contains(rotations, r => Quaternion.Angle(r, rotations[0]) > 1f);
            Assert.All(rotations, r => Assert.True(OnSteps(r)));
        }
        var fixedLevel = Rotations(Level("Level1"));
        for (var i = 0; i < 8; i++)
        {
            // Level1's fixed scramble, pieces sorted by name: indices with bit 2 set (2, 3, 6, 7)
            // turn 90 degrees about Y, the rest are unturned.
            Assert.Equal(0f, Quaternion.Angle(fixedLevel[i], (i & 2) != 0 ? Quaternion.Euler(0, 90, 0) : Quaternion.identity), 2);
        }
    }

    // Every Euler angle a whole number of quarter turns.
    private static bool OnSteps(Quaternion rotation)
    {
        var angles = rotation.eulerAngles;
        // Each angle rounds to the nearest multiple of 90, e.g. (0, 269.996, 359.997) gives (0,
        // 270, 360); 360 is a full turn, so the rebuilt rotation still matches within 0.01
        // degrees.
        var steps = new Vector3(Mathf.Round(angles.x / 90f), Mathf.Round(angles.y / 90f), Mathf.Round(angles.z / 90f)) * 90f;
        return Quaternion.Angle(rotation, Quaternion.Euler(steps)) < 0.01f;
    }
}
