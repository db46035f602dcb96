/*
 * Runs one chapter's levels in order. LoadLevels builds a level for each LevelPlaceholder child
 * into a linked list and picks the first unsolved one. Enable listens to that level only; when it
 * reports solved, the chapter either raises OnChapterEnd once every level is solved or moves on to
 * the next unsolved one. ReloadChapter rebuilds chosen levels from their placeholders while
 * keeping their places in the list. LoadLevels must have run before Enable, Disable or a reload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChapterBehaviour : MonoBehaviour
{
    public Color lightColor;
    public LinkedList<LevelBehaviour> levels = new LinkedList<LevelBehaviour>();
    public LinkedListNode<LevelBehaviour> currentLevel;
    public event System.Action<ChapterBehaviour> OnChapterEnd = delegate { };
    /// <summary>
    /// Set by Enable and cleared by Disable, so a Disable without an Enable before it is a no-op.
    /// </summary>
    private bool isEnabled;

    public ChapterDollyShot ChapterShot => GetComponent<ChapterDollyShot>();

    /// <summary>
    /// On an empty list this is true, and HasBegun is false.
    /// </summary>
    public bool IsCompleted => levels.All(l => l.IsSolved);

    public bool HasBegun => levels.Any(l => l.IsSolved);

    public IEnumerator LoadLevels()
    {
        foreach (var placeholder in GetComponentsInChildren<LevelPlaceholder>())
        {
            levels.AddLast(Build(placeholder));
            // Yields one frame after each level is built.
            yield return null;
        }
        currentLevel = FirstUnsolved();
    }

    public void Enable()
    {
        isEnabled = true;
        // Only the current level is subscribed, and Disable unsubscribes through currentLevel, so
        // currentLevel must not change between the two calls.
        currentLevel.Value.OnLevelSolved += OnLevelSolved;
        currentLevel.Value.Enable();
    }

    public void Disable()
    {
        if (!isEnabled)
        {
            return;
        }
        isEnabled = false;
        currentLevel.Value.OnLevelSolved -= OnLevelSolved;
        currentLevel.Value.Disable();
    }

    public void Reload(float delay, bool resetLevels, bool currentLevelOnly, bool enable)
    {
        StartCoroutine(ReloadChapter(delay, resetLevels, currentLevelOnly, enable, false));
    }

    public IEnumerator ReloadChapter(float delay, bool resetLevels, bool currentLevelOnly, bool enable, bool restart)
    {
        yield return new WaitForSeconds(delay);
        // The handler is detached before any level is destroyed and replaced.
        Disable();
        for (var node = levels.First; node != null; node = node.Next)
        {
            if (ShouldRebuild(node, resetLevels, currentLevelOnly, restart))
            {
                // Replacing the node's value keeps the level at its place in the list.
                node.Value = Rebuild(node.Value);
            }
        }
        // Recomputed because rebuilt levels may now be unsolved.
        currentLevel = FirstUnsolved();
        if (enable)
        {
            Enable();
        }
    }

    public void EndGame()
    {
        foreach (var level in levels)
        {
            level.EndGame();
        }
    }

    // A level out of step with the saved progress is always rebuilt; a reset rescrambles the
    // current level or every unsolved one; a restart rebuilds them all.
    bool ShouldRebuild(LinkedListNode<LevelBehaviour> node, bool resetLevels, bool currentLevelOnly, bool restart)
    {
        var level = node.Value;
        // For example, after the saved progress is cleared, a level still solved in the scene no
        // longer matches its saved state and is rebuilt. With resetLevels true and
        // currentLevelOnly false, solved levels are kept and the unsolved ones are rescrambled.
        return restart || level.IsSolved != Levels.IsSolved(level.name)
            || resetLevels && (currentLevelOnly ? node == currentLevel : !level.IsSolved);
    }

    void OnLevelSolved(LevelBehaviour level)
    {
        // The solved level is detached before currentLevel moves on.
        Disable();
        if (IsCompleted)
        {
            OnChapterEnd(this);
            return;
        }
        currentLevel = FirstUnsolved();
        Enable();
    }

    // The first unsolved level, or the last one when all are solved.
    LinkedListNode<LevelBehaviour> FirstUnsolved()
    {
        // The list must not be empty, since levels.First is null otherwise.
        var node = levels.First;
        while (node.Next != null && node.Value.IsSolved)
        {
            node = node.Next;
        }
        return node;
    }

    LevelBehaviour Rebuild(LevelBehaviour level)
    {
        // The placeholder is the parent that Build attached the level to.
        var placeholder = level.transform.parent.GetComponent<LevelPlaceholder>();
        Destroy(level.gameObject);
        // The level's scene object goes with it.
        Destroy(level.sceneObject);
        return Build(placeholder);
    }

    LevelBehaviour Build(LevelPlaceholder placeholder)
    {
        var level = ((GameObject)Instantiate(placeholder.levelPrefab)).GetComponent<LevelBehaviour>();
        // Instantiate names the copy with a "(Clone)" suffix; restoring the prefab name keeps it
        // matching the names stored in Levels.
        level.name = placeholder.levelPrefab.name;
        level.transform.parent = placeholder.transform;
        level.Init();
        return level;
    }
}
