/*
 * Tests the puzzle rules against a built scene: which pieces a slice turn takes, when a drag or
 * rotation counts as a move, how the axis helpers read vectors, how saved progress resets, which
 * levels a chapter reload rebuilds and when screens accept taps. Scene tests build, start or
 * resume a level, then advance time with Run before they assert.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests : GameTest
{
    [Fact]
    public void SliceIsFoundFromWhereThePiecesStandNotFromTheirNames()
    {
        Scene.Build();
        Run(0.2f);
        var level = Level("Level1");
        var slice = level.GetComponentInChildren<SliceBehaviour>();
        // Taking the first piece by name gives a fixed starting piece, and sorting the indices
        // makes the check independent of the order GetSlice returns them in.
        var first = level.GetComponentsInChildren<PieceBehaviour>().OrderBy(p => p.name).First();
        Assert.Equal(new[] { 0, 1, 4, 5 }, slice.GetSlice(Vector3.right, Vector3.back, first).OrderBy(i => i));
        // The scramble turned the top layer, so pieces 2 and 3 now stand above pieces 0 and 4.
        Assert.Equal(new[] { 0, 2, 3, 4 }, slice.GetSlice(Vector3.up, Vector3.back, first).OrderBy(i => i));
    }

    [Fact]
    public void DragUnderHalfAStepSpringsBackAndIsNoTurn()
    {
        Resume("Level1");
        var level = Level("Level2");
        var scrambled = Rotations(level);
        // A 20-pixel horizontal drag in four steps must leave every rotation as scrambled and the
        // fraction unchanged.
        Drag(OnScreen(level), new Vector2(20, 0), 4);
        Assert.True(Same(scrambled, Rotations(level)));
        Assert.Equal("0/3", Fraction(level));
    }

    [Fact]
    public void OnlyAnotherRotationIsANewOne()
    {
        var quarter = new RotationState(new int[0], Quaternion.identity, Quaternion.Euler(0, 90, 0), Axes.Y);
        Assert.True(quarter.IsNewRotation());
        // A full turn about Y is the same orientation as the identity, so it is not new.
        quarter.targetRotation = Quaternion.Euler(0, 360, 0);
        Assert.False(quarter.IsNewRotation());
        // A 0.01-degree tilt still counts as the same rotation, so the comparison allows some
        // tolerance.
        quarter.targetRotation = Quaternion.Euler(0.01f, 0, 0);
        Assert.False(quarter.IsNewRotation());
        // A quaternion and its negation describe the same orientation.
        quarter.targetRotation = new Quaternion(0, 0, 0, -1);
        Assert.False(quarter.IsNewRotation());
    }

    [Fact]
    public void AxisHelpersFollowTheLargestComponent()
    {
        // The Y component, -0.9, has the largest magnitude, so it gives the axis, its sign gives
        // Backward, and Generalize keeps only that component.
        var drag = new Vector3(0.2f, -0.9f, 0.3f);
        Assert.Equal(Axes.Y, drag.GetAxis());
        Assert.Equal(Directions.Backward, drag.GetDirection());
        Assert.Equal(new Vector3(0, -0.9f, 0), drag.Generalize());
        Assert.Equal(Directions.Forward, new Vector3(0, 0, 2).GetDirection());
        Assert.Equal(Axes.None, Vector3.zero.GetAxis());
        Assert.Equal(Vector3.zero, Vector3.zero.Generalize());
        // X and Z come back from (90, -1, 180), but nothing comes back from (0, -1, 0), so -1 and
        // 0 do not count as valid components.
        Assert.Equal(new[] { Axes.X, Axes.Z }, Utils.GetValidAxes(new Vector3(90, -1, 180)));
        Assert.Empty(Utils.GetValidAxes(new Vector3(0, -1, 0)));
    }

    [Fact]
    public void ResetUnsolvesEveryLevelAndHardResetDeletesEveryPreference()
    {
        // The unrelated key shows that ResetSolved clears only solved flags, while HardResetSolved
        // deletes every preference.
        PlayerPrefs.SetInt("Other", 1);
        // Level1 must stay unsolved after Level10 is marked, so one level's key is not read as
        // another's.
        Levels.MarkSolved("Level10");
        Assert.False(Levels.IsSolved("Level1"));
        Levels.MarkSolved("Level1");
        Levels.ResetSolved();
        Assert.False(Levels.IsSolved("Level1") || Levels.IsSolved("Level10"));
        Assert.True(PlayerPrefs.HasKey("Other"));
        Levels.MarkSolved("Level1");
        Levels.HardResetSolved();
        Assert.False(Levels.IsSolved("Level1") || PlayerPrefs.HasKey("Other"));
    }

    [Theory]
    [InlineData("Chapter2", false, false, false, false, "")]
    [InlineData("Chapter2", true, true, false, false, "Level3")]
    [InlineData("Chapter2", true, false, false, false, "Level3 Level4")]
    [InlineData("Chapter1", true, false, false, false, "Level2")]
    [InlineData("Chapter1", false, false, true, false, "Level1 Level2")]
    [InlineData("Chapter1", false, false, false, true, "Level1")]
    public void ReloadRebuildsTheLevelsAskedForAndThoseOutOfStepWithProgress(string name, bool reset, bool currentOnly, bool restart, bool progressReset, string rebuilt)
    {
        Start("Level1");
        if (progressReset)
        {
            Levels.ResetSolved();
        }
        var chapter = GameObject.Find(name).GetComponent<ChapterBehaviour>();
        var before = chapter.levels.ToArray();
        chapter.StartCoroutine(chapter.ReloadChapter(0f, reset, currentOnly, false, restart));
        Run(0.1f);
        // Rebuilt levels are those missing from the earlier array, joined by spaces; an empty
        // string means nothing was replaced.
        Assert.Equal(rebuilt, string.Join(" ", chapter.levels.Where(l => !before.Contains(l)).Select(l => l.name)));
        Assert.Equal(2, chapter.GetComponentsInChildren<LevelBehaviour>().Length);
    }

    [Fact]
    public void ScreensTakeNoTapWhileLoadingOrPlaying()
    {
        Levels.MarkSolved("Level1");
        Scene.Build();
        Run(0.02f);
        // This tap comes 0.02 seconds in, while loading, so Level2 shows no fraction yet.
        Tap(new Vector2(400, 550));
        Assert.Equal("", Fraction(Level("Level2")));
        Tap(new Vector2(400, 550));
        Run(4f);
        Tap(new Vector2(400, 550));
        // Once the transitions settle, taps are allowed again and the fade is fully transparent.
        Assert.True(Screens.canTransition);
        Assert.Equal(0f, Screens.fade.material.color.a);
    }
}
