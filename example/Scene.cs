/*
 * Builds the object tree the game runs on. It registers the GUI widget prefabs under resource
 * paths with the host and creates four level prefabs, each a set of eight pieces at the corners of
 * a cube. It then places the cameras, screen overlay, room, scenery, level GUI and game
 * controller. A root object made by Node starts inactive and is activated only after its fields
 * are wired. Components that read those fields on activation therefore see them set. The level
 * prefabs are split two per chapter through placeholders under the game controller.
 */
using System.Linq;
using UnityEngine;

// Builds in code what Unity would load from the game's scene and prefabs: the host's part, on the engine stand-in.
public static class Scene
{
    /// <summary>
    /// X positions of the four level placeholders, indexed by level number minus one; chapter c
    /// takes entries 2c and 2c + 1.
    /// </summary>
    private static readonly float[] placeholderX = { -4.5f, -1.5f, 1.5f, 4.5f };

    public static void Build()
    {
        Screen.SetResolution(800, 600, false);
        // Four probes of 27 coefficients each; i % 27 repeats the values 1 to 27 for every probe,
        // so all four probes are alike.
        LightmapSettings.lightProbes = new LightProbes { coefficients = Enumerable.Range(0, 4 * 27).Select(i => 1f + i % 27).ToArray() };

        // Node never activates this root, so the templates under it stay inactive;
        // ChapterBehaviour instantiates copies of the level prefabs.
        var prefabs = Node("Prefabs").transform;
        // Register returns the object it was given, so the component can be added in the same
        // expression.
        Register("Prefabs/GUI/Slice", Node("Slice", prefabs)).AddComponent<SliceBehaviour>();
        Register("Prefabs/GUI/Turn", Widget("Turn", prefabs)).AddComponent<TurnBehaviour>();
        Register("Prefabs/GUI/Hint", Widget("Hint", prefabs)).AddComponent<HintBehaviour>();
        // The TextMesh must be on the object too, since FractionBehaviour writes its text through
        // GetComponent<TextMesh>.
        var fraction = Register("Prefabs/GUI/TurnFraction", Widget("TurnFraction", prefabs));
        fraction.AddComponent<TextMesh>();
        fraction.AddComponent<FractionBehaviour>();
        var mobile = Node("Mobile", prefabs);
        var scenery = Node("Garden", prefabs);
        // One pair of materials is shared by all four levels.
        var pieceMaterial = new Material();
        var pieceMaterialLow = new Material();

        var levels = new GameObject[4];
        for (var i = 0; i < 4; i++)
        {
            var level = Node("Level" + (i + 1), prefabs);
            var set = Node("Set", level.transform);
            set.AddComponent<SetBehaviour>();
            for (var p = 0; p < 8; p++)
            {
                // Bits 0, 1 and 2 of p pick x, y and z as -0.5 or +0.5, so pieces 0 to 7 fill a
                // 2x2x2 cube; for example p = 6 (binary 110) sits at (-0.5, 0.5, 0.5), which is
                // why pieces 2, 3, 6 and 7 form the top layer.
                var piece = Node("Piece" + p, set.transform, new Vector3((p & 1) - 0.5f, ((p >> 1) & 1) - 0.5f, ((p >> 2) & 1) - 0.5f));
                piece.AddComponent<BoxCollider>();
                piece.AddComponent<MeshCollider>();
                piece.AddComponent<PieceBehaviour>();
            }
            var behaviour = level.AddComponent<LevelBehaviour>();
            behaviour.pieceMaterial = pieceMaterial;
            behaviour.pieceMaterialLow = pieceMaterialLow;
            behaviour.rotationTransform = set.transform;
            // By default each level gets its index as turn count (0 to 3); the first two are
            // overwritten below.
            behaviour.turnCount = i;
            levels[i] = level;
        }
        var first = levels[0].GetComponent<LevelBehaviour>();
        first.isRandom = false;
        first.turnCount = 1;
        first.scenePrefab = scenery;
        // The top layer (pieces 2, 3, 6, 7) turned a quarter about Y.
        first.initialRotationState = new[] { Turn(Axes.Y, 2, 3, 6, 7) };
        var second = levels[1].GetComponent<LevelBehaviour>();
        second.isRandom = false;
        second.turnCount = 3;
        second.showReset = true;
        // The top layer, then the left layer and the front layer with the pieces that stand in them by then.
        second.initialRotationState = new[] { Turn(Axes.Y, 2, 3, 6, 7), Turn(Axes.X, 0, 2, 3, 4), Turn(Axes.Z, 0, 1, 4, 7) };

        // DollyShot.Awake reads Camera.main.transform.parent, so the main camera must be tagged
        // MainCamera and be a child of this rig.
        var rig = Node("CameraRig", null, new Vector3(0, 0, -12));
        var main = Node("Main Camera", rig.transform);
        main.tag = "MainCamera";
        main.AddComponent<Camera>();
        main.AddComponent<PostEffects>();
        Node("Light", main.transform).AddComponent<Light>();
        // Activated only once its children are in place.
        rig.SetActive(true);

        var gui = Node("GuiCamera", null, new Vector3(0, 100, 0));
        gui.AddComponent<Camera>();
        gui.SetActive(true);

        // Placed at the GUI camera's height and 5 units in front of it.
        var screens = Node("_Screens", null, new Vector3(0, 100, 5));
        var screen = screens.AddComponent<ScreenBehaviour>();
        screen.loading = Node("Loading", screens.transform);
        screen.loading.AddComponent<LoadingBehaviourScript>();
        screen.fade = Node("Fade", screens.transform).AddComponent<Renderer>();
        // The fade starts fully transparent.
        screen.fade.material = new Material { color = Color.clear };
        screen.title = Node("Title", screens.transform).AddComponent<TextMesh>();
        screen.reset = Node("Reset", screens.transform);
        // The reset object starts hidden.
        screen.reset.SetActive(false);
        screens.SetActive(true);

        var room = Node("Room", null, new Vector3(0, 0, 10));
        room.AddComponent<Renderer>().material = new Material();
        room.SetActive(true);
        Node("MobileStrings", null, new Vector3(0, 5, 0)).SetActive(true);
        var sceneryObject = Node("Scenery", null, new Vector3(0, -3, 5));
        sceneryObject.tag = "Scenery";
        sceneryObject.AddComponent<Renderer>().material = new Material();
        sceneryObject.SetActive(true);
        // A root object named after the scenery prefab, placed at the position of the first level
        // placeholder.
        Node(scenery.name, null, new Vector3(-4.5f, -2, 2)).SetActive(true);

        var levelGui = Node("LevelGui");
        var buttons = levelGui.AddComponent<LevelGuiBehaviour>();
        buttons.chapterButton = Node("ChapterButton", levelGui.transform).AddComponent<BoxCollider>().transform;
        buttons.rescrambleButton = Node("RescrambleButton", levelGui.transform).AddComponent<BoxCollider>().transform;
        levelGui.SetActive(true);

        // The controller root is activated last, after its chapters, placeholders and shots are
        // attached.
        var game = Node("GameController", null);
        var controller = game.AddComponent<GameController>();
        controller.room = room;
        controller.mobile = mobile;
        // Each shot is an active root transform at the given position, pitched about X by the
        // given degrees.
        game.AddComponent<EndingDollyShot>().shot = Shot("EndingShot", new Vector3(0, 2, -20), 10);
        game.AddComponent<StartingDollyShot>().shot = Shot("StartingShot", new Vector3(0, 8, -25), 20);
        game.AddComponent<ChapterDollyShot>().shot = Shot("CreditShot", new Vector3(0, 4, -18), 15);
        var colors = new[] { new Color(1f, 0.8f, 0.6f), new Color(0.6f, 0.8f, 1f) };
        for (var c = 0; c < 2; c++)
        {
            var chapter = Node("Chapter" + (c + 1), game.transform);
            chapter.AddComponent<ChapterBehaviour>().lightColor = colors[c];
            // The two chapter shots sit at x = -3 and x = 3.
            chapter.AddComponent<ChapterDollyShot>().shot = Shot("Chapter" + (c + 1) + "Shot", new Vector3(c * 6 - 3, 3, -10), 15);
            // Chapter 1 gets levels 1 and 2, chapter 2 gets levels 3 and 4.
            for (var l = c * 2; l < c * 2 + 2; l++)
            {
                Node("Placeholder" + (l + 1), chapter.transform, new Vector3(placeholderX[l], 0, 0)).AddComponent<LevelPlaceholder>().levelPrefab = levels[l];
            }
        }
        game.SetActive(true);
    }

    /// <summary>
    /// A quarter turn about the axis, starting from the identity rotation.
    /// </summary>
    private static RotationState Turn(Axes axis, params int[] slice) =>
        new RotationState(slice, Quaternion.identity, Quaternion.AngleAxis(90f, axis.GetVector3()), axis);

    private static Transform Shot(string name, Vector3 position, float pitch)
    {
        var shot = Node(name, null, position);
        shot.transform.localRotation = Quaternion.Euler(pitch, 0, 0);
        shot.SetActive(true);
        return shot.transform;
    }

    private static GameObject Widget(string name, Transform parent)
    {
        var widget = Node(name, parent);
        widget.AddComponent<BoxCollider>();
        widget.AddComponent<Renderer>().material = new Material { color = Color.white };
        return widget;
    }

    private static GameObject Register(string path, GameObject prefab)
    {
        Host.Register(path, prefab);
        return prefab;
    }

    // A new object: under the parent given, else an inactive root that the caller activates once its fields are set.
    private static GameObject Node(string name, Transform parent = null, Vector3 position = default)
    {
        var node = new GameObject(name);
        if (parent == null)
        {
            // A root stays inactive until the caller calls SetActive; a child follows its parent's
            // state.
            node.SetActive(false);
        }
        // The parent is set before localPosition so the position is read relative to that parent.
        node.transform.parent = parent;
        node.transform.localPosition = position;
        return node;
    }
}
