/*
 * Runs the game flow over an ordered list of chapters. On start it loads every chapter's levels
 * and walks forward to the chapter to resume. From there it either plays the intro, resumes the
 * current chapter, or shows the credits. A chapter's end event moves play on to the next chapter
 * or to the ending, and the Back and Rescramble buttons reload the current chapter. Room visuals
 * cross-fade between two texture slots on the room material. Lighting tints the light probes,
 * always starting again from a copy of their first coefficients.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoSingleton<GameController>
{
    /// <summary>
    /// Stride between probes in the probe coefficient array; TransitionLighting scales only the
    /// first three floats of each stride.
    /// </summary>
    private const int coefficientsPerProbe = 27;
    /// <summary>
    /// Joined with a texture name in LoadNextRoomTexture, e.g. "Textures/RoomRestored"; chapter
    /// names are also used as texture names.
    /// </summary>
    private const string roomTexturePath = "Textures/";
    private const string roomRuinedTexture = "RoomRuined";
    private const string roomRestoredTexture = "RoomRestored";
    /// <summary>
    /// Chooses Levels.HardResetSolved over Levels.ResetSolved in Reload.
    /// </summary>
    public bool hardReset = false;
    /// <summary>
    /// When false, PlayGame takes the resume branch even if the first level is unsolved.
    /// </summary>
    public bool playIntro = true;
    public Color startingColor = Color.black;

    public GameObject room = null;
    public GameObject mobile;
    private ScreenBehaviour screen;

    /* Chapter setup */
    private LinkedList<ChapterBehaviour> chapters;
    /// <summary>
    /// Node of the chapter in play; set by Start and ReloadChapters, advanced by PlayGame and
    /// StartChapter.
    /// </summary>
    private LinkedListNode<ChapterBehaviour> currentChapter;
    /// <summary>
    /// Largest completed chapter name by string.Compare; passed to screen.OnChapterEnd.
    /// </summary>
    private string finishedChapter;
    /// <summary>
    /// Largest chapter name reached by string.Compare; read by OnChapterBackHit.
    /// </summary>
    private string startedChapter;
    
    /* Dolly Shots */
    private EndingDollyShot endingShot;
    private ChapterDollyShot creditShot;
    private StartingDollyShot startingShot;

    /* Lighting */
    private float[] initialCoefficients;

    /* State */
    private bool isStarting = false;
    private GameObject mobileStrings;
    /// <summary>
    /// Single mobile instance under mobileStrings, made by InstantiateMobile and destroyed when the
    /// ending plays.
    /// </summary>
    private GameObject mobileObject;
    /// <summary>
    /// Slot now shown on the room: 0 sends the next texture to "_Texture2", 1 sends it to
    /// "_MainTex"; TransitionRoom flips it.
    /// </summary>
    private int activeRoomTexture = 0;

    protected override void Awake()
    {
        base.Awake();
        // Instantiating the probes makes later coefficient writes go to this copy instead of the
        // loaded probe object.
        LightmapSettings.lightProbes = Instantiate(LightmapSettings.lightProbes) as LightProbes;
        // Baseline read once, before any tint, so every lighting frame scales from the same
        // values.
        initialCoefficients = LightmapSettings.lightProbes.coefficients;
        screen = GameObject.Find("_Screens").GetComponent<ScreenBehaviour>();
        endingShot = GetComponent<EndingDollyShot>();
        creditShot = GetComponent<ChapterDollyShot>();
        startingShot = GetComponent<StartingDollyShot>();
        // The order of the child components here is the play order used by every traversal.
        chapters = new LinkedList<ChapterBehaviour>(GetComponentsInChildren<ChapterBehaviour>());
        mobileStrings = GameObject.Find("MobileStrings");
    }

    public IEnumerator Start()
    {
        // Unity runs Start as a coroutine, so each chapter's LoadLevels finishes before the next
        // one starts.
        screen.OnLoading();
        InstantiateMobile();

        foreach (var chapter in this.chapters)
        {
            yield return StartCoroutine(chapter.LoadLevels());
        }

        var chapterName = string.Empty;
        this.currentChapter = this.chapters.First;

        // Advances while the chapter is completed and the next one has begun. Example: Chapter1
        // completed and Chapter2 begun stops on Chapter2 with chapterName "Chapter1". If the first
        // chapter is not completed, chapterName stays empty.
        while (this.currentChapter.Value.IsCompleted)
        {
            chapterName = this.currentChapter.Value.name;
            if (this.currentChapter.Next == null || !this.currentChapter.Next.Value.HasBegun)
            {
                break;
            }
            this.currentChapter = this.currentChapter.Next;
        }

        startedChapter = this.currentChapter.Value.name;
        var firstLevelName = this.chapters.First.Value.levels.First.Value.name;

        // An unsolved first level counts as a new game; otherwise the saved progress is resumed.
        if (!Levels.IsSolved(firstLevelName))
        {
            StartGameAsync();
        }
        else
        {
            this.finishedChapter = chapterName;
            this.screen.OnLoaded(chapterName);

            Color transtionColor;
            // Last chapter completed means the whole game is done: credits loop, white light, and
            // chapters told to end.
            if (this.currentChapter.Next == null && this.currentChapter.Value.IsCompleted)
            {
                this.creditShot.Loop(.5f, 1f);
                transtionColor = Color.white;

                if (this.mobileObject != null)
                {
                    Destroy(this.mobileObject);
                }

                yield return new WaitForSeconds(.5f);

                foreach (var chapter in this.chapters)
                {
                    chapter.EndGame();
                }
            }
            else
            {
                // Otherwise the resumed chapter's camera loop and room texture are shown, lit in
                // its color.
                this.currentChapter.Value.ChapterShot.Loop(.5f, 4f);

                transtionColor = this.currentChapter.Value.lightColor;
                LoadNextRoomTexture(this.currentChapter.Value.name);
            }

            RestoreScenery(5f);
            AudioController.Play("Opening");
            // Started by name so DelayStart can stop it with StopCoroutine("TransitionRoom").
            StartCoroutine("TransitionRoom", 3);
            StartCoroutine(TransitionLighting(room.renderer.material.GetColor("_Tint"), transtionColor, 3f));
        }
    }

    public void Reload(string chapterName)
    {
        // Fades out at once and drops every running transition before the state is reset.
        this.screen.OnFadeOut(0f);
        StopAllCoroutines();
        // Stopping the coroutines ended any pending DelayStart, so no start is pending any more.
        this.isStarting = false;
        InstantiateMobile();
        this.creditShot.StopLoop(0f);
        this.currentChapter.Value.ChapterShot.StopLoop(0f);

        if (this.hardReset)
        {
            Levels.HardResetSolved();
        }
        else
        {
            Levels.ResetSolved();
        }
        LevelSequencer.Reset();
        StartCoroutine(ReloadChapters(chapterName));
    }

    public IEnumerator ReloadChapters(string chapterName)
    {
        // Clears the preference stored under this GameObject's name.
        PlayerPrefs.DeleteKey(this.name);


        // Chapters before the named one get true as the second reload argument. The named
        // chapter's arguments depend on whether it is completed, and later chapters get false. An
        // empty name leaves currentChapter unchanged and passes false throughout.
        var shouldResetLevels = chapterName != string.Empty;
        var chapterNode = this.chapters.First;
        while (chapterNode != null)
        {
            var chapter = chapterNode.Value;
            if (shouldResetLevels && chapter.name == chapterName)
            {
                this.currentChapter = chapterNode;
                shouldResetLevels = false;

                if (chapterNode.Value.IsCompleted)
                {
                    yield return StartCoroutine(chapter.ReloadChapter(0f, false, false, false, false));
                }
                else
                {
                    yield return StartCoroutine(chapter.ReloadChapter(0f, true, true, false, true));
                }
            }
            else
            {
                yield return StartCoroutine(chapter.ReloadChapter(0f, shouldResetLevels, false, false, false));
            }

            // Unsubscribes every chapter; PlayChapter or StartChapter adds the one handler back.
            // Removing a handler that was never added does nothing in C#.
            chapter.OnChapterEnd -= OnChapterEnd;
            chapterNode = chapterNode.Next;
        }

        this.screen.Reload();

        // While a start is pending, DelayStart will call PlayGame itself.
        if (!this.isStarting)
        {
            PlayGame();
        }
    }

    public void StartGameAsync()
    {
        // Calls during the one-second fade are ignored; PlayChapter or Reload clears the flag.
        if (this.isStarting)
        {
            return;
        }

        this.isStarting = true;
        screen.OnFadeOut(1f);
        StartCoroutine(DelayStart());
    }

    IEnumerator DelayStart()
    {
        yield return new WaitForSeconds(1f);
        // Stops the resume-screen room transition so PlayGame can start its own.
        StopCoroutine("TransitionRoom");
        this.currentChapter.Value.ChapterShot.StopLoop(1f);
        PlayGame();
    }

    IEnumerator DelayChapter()
    {
        // Ten seconds matches the intro lighting transition in PlayGame before the chapter is
        // enabled.
        yield return new WaitForSeconds(10f);
        PlayChapter();
    }

    void PlayChapter()
    {
        AudioController.Play("Levels");
        // Subscribed here and removed in OnChapterEnd, so each chapter fires the handler once per
        // run.
        this.currentChapter.Value.OnChapterEnd += OnChapterEnd;
        this.currentChapter.Value.Enable();
        // Keeps the larger name, e.g. "Chapter2" replaces "Chapter1" because the compare is
        // positive.
        if (string.Compare(this.currentChapter.Value.name, this.startedChapter) > 0)
        {
            this.startedChapter = this.currentChapter.Value.name;
        }
        this.isStarting = false;
    }

    void RestoreScenery(float duration)
    {
        // Nothing is restored while the first chapter is current.
        if (this.currentChapter == this.chapters.First)
        {
            return;
        }

        var gameObjects = GameObject.FindGameObjectsWithTag("Scenery");
        foreach (var gameObject in gameObjects)
        {
            // A value of 1 marks scenery as fully restored, so it is skipped.
            if (gameObject.renderer.material.GetFloat("_DissolveTime") != 1f)
            {
                StartCoroutine(TransitionMaterial(gameObject.renderer.material, duration));
            }
        }
    }

    void PlayGame()
    {
        // A completed game is restarted from Chapter1 through the full reload path.
        if (IsGameCompleted())
        {
            this.Reload("Chapter1");
            return;
        }

        var firstLevelName = chapters.First.Value.levels.First.Value.name;

        // Intro path: 6-second fade and room transition, 10-second lighting, starting dolly shot,
        // and the chapter enabled after DelayChapter.
        if (!Levels.IsSolved(firstLevelName) && this.playIntro)
        {
            LoadNextRoomTexture(this.currentChapter.Value.name);
            screen.OnPlayStart(6f);
            AudioController.Play("StartGame");
            StartCoroutine("TransitionRoom", 6);
            StartCoroutine(TransitionLighting(startingColor, this.currentChapter.Value.lightColor, 10f));
            StartCoroutine(this.startingShot.AnimateTo());
            StartCoroutine(DelayChapter());
        }
        else
        {
            // A completed current chapter means play resumes on the next one.
            if (this.currentChapter.Value.IsCompleted)
            {
                this.currentChapter = this.currentChapter.Next;
            }
            
            LoadNextRoomTexture(this.currentChapter.Value.name);
            screen.OnPlayStart(2f);
            RestoreScenery(6f);
            StartCoroutine("TransitionRoom", 6);
            StartCoroutine(TransitionLighting(startingColor, this.currentChapter.Value.lightColor, 6f));
            PlayChapter();

        }
    }

    IEnumerator EndGame()
    {
        // Loads the restored texture into the inactive slot, then waits 2 seconds before
        // transitioning to it.
        LoadNextRoomTexture(roomRestoredTexture);
        screen.OnGameEnd();
        yield return new WaitForSeconds(2f);

        StartCoroutine("TransitionRoom", 10);
        StartCoroutine(TransitionLighting(this.currentChapter.Value.lightColor, Color.white, 2.5f));
        RestoreScenery(2.5f);

        if (this.mobileObject != null)
        {
            Destroy(this.mobileObject);
        }
        StartCoroutine(this.endingShot.AnimateTo(0f));

        foreach (var chapter in this.chapters)
        {
            chapter.EndGame();
        }

        // Credits begin 3 seconds after the room, light and scenery transitions start.
        yield return new WaitForSeconds(3f);
        AudioController.Play("Credits");
        screen.OnEndingStart();
        this.creditShot.Loop(2.25f, 1f);
      
    }

    bool IsGameCompleted()
    {
        // Returns true for an empty list as well.
        foreach (var chapter in this.chapters)
        {
            if(!chapter.IsCompleted) return false;
        }
        return true;
    }

    public void OnRescrambleHit()
    {
        // Ignored unless the screen allows a transition.
        if (!screen.canTransition)
        {
            return;
        }

        screen.OnRescramble();
        if (this.currentChapter != null)
        {
            var chapter = this.currentChapter.Value;
            if (chapter != null)
            {
                if (chapter.currentLevel != null)
                {
                    var level = chapter.currentLevel.Value;
                    if (level != null)
                    {
                        // Records a design event with the current level's name, when one exists.
                        GA.API.Design.NewEvent("Button:Rescramble:" + level.name);
                    }
                }

                // Reloads the current chapter after 0.5 seconds.
                chapter.Reload(.5f, true, true, true);
            }
        }
    }

    public void OnChapterBackHit()
    {
        if (!screen.canTransition)
        {
            return;
        }

        // "Chapter1" is passed to the screen as an empty string.
        if (this.startedChapter == "Chapter1")
        {
            screen.OnChapterEnd(string.Empty);
        }
        else
        {
            screen.OnChapterEnd(this.startedChapter);
        }

        if (this.currentChapter != null)
        {
            var chapter = this.currentChapter.Value;
            if (chapter != null)
            {
                if (chapter.currentLevel != null)
                {
                    var level = chapter.currentLevel.Value;
                    if (level != null)
                    {
                        GA.API.Design.NewEvent("Button:Back:" + level.name);
                    }
                }

                AudioController.Play(chapter.name);
                chapter.ChapterShot.Loop(1f, 4f);
                // Unsubscribed so the reloaded chapter does not raise a chapter end into this
                // controller.
                chapter.OnChapterEnd -= OnChapterEnd;
                chapter.Reload(1f, true, true, false);
            }
        }
    }

    public void StartChapter()
    {
        // Requires currentChapter to have a next node, since it moves to it and subscribes there.
        this.currentChapter.Value.ChapterShot.StopLoop(1f);
        this.currentChapter = this.currentChapter.Next;
        this.currentChapter.Value.OnChapterEnd += OnChapterEnd;
        this.currentChapter.Value.Enable();
        if (string.Compare(this.currentChapter.Value.name, this.startedChapter) > 0)
        {
            this.startedChapter = this.currentChapter.Value.name;
        }
        Debug.Log("StartChapter: " + startedChapter);
        this.screen.OnChapterStart();
        AudioController.Play("Levels");
    }

    void OnChapterEnd(ChapterBehaviour chapter)
    {
        // Acts on currentChapter, not on the chapter argument, so the chapter that raised the
        // event must be the current one.
        this.currentChapter.Value.OnChapterEnd -= OnChapterEnd;
        this.currentChapter.Value.Disable();

        // Spaces become underscores in the event name, e.g. "Chapter 1" gives "Chapter_1".
        var chapterName = chapter.name.Replace(' ', '_');
        GA.API.Design.NewEvent("Chapter:Completed:" + chapterName);

        if (string.Compare(chapter.name, this.finishedChapter) > 0)
        {
            this.finishedChapter = chapter.name;
        }

        if (IsGameCompleted())
        {
            GA.API.Design.NewEvent("Game:Completed");
            StartCoroutine(EndGame());
        }
        else
        {
            RestoreScenery(5f);
            AudioController.Play(this.currentChapter.Value.name);
            // Only loads the next chapter's texture into the inactive slot; no room transition
            // starts here.
            LoadNextRoomTexture(this.currentChapter.Next.Value.name);
            screen.OnChapterEnd(this.finishedChapter);
            this.currentChapter.Value.ChapterShot.Loop(1f, 4f);
        }        
    }

    void InstantiateMobile()
    {
        // Start and Reload both call this; the null check keeps a single instance.
        if (this.mobileObject == null)
        {
            this.mobileObject = Instantiate(mobile) as GameObject;
            this.mobileObject.transform.parent = mobileStrings.transform;
        }
    }

    void LoadNextRoomTexture(string textureName)
    {
        var propertyName = activeRoomTexture == 0 ? "_Texture2" : "_MainTex";
        var texture = Utils.LoadResource<Texture2D>(roomTexturePath + textureName);

        this.room.renderer.material.SetTexture(propertyName, texture);
        // Frees assets that no longer have references, such as the texture just replaced.
        Resources.UnloadUnusedAssets();
    }

    IEnumerator TransitionRoom(float duration = 1f)
    {
        var time = 0f;
        var percent = 0f;

        while (time < duration)
        {
            if (activeRoomTexture == 0)
            {
                // Subtracting 1 centers the eased 0-to-2 range on zero; slot 1 runs mirrored.
                percent = Easing.EaseInOutQuad(0f, 2f, time / duration) - 1f;
            }
            else
            {
                percent = 1f - Easing.EaseInOutQuad(0f, 2f, time / duration);
            }

            this.room.renderer.material.SetFloat("_DissolveTime", percent);
            // The last frame written is the one before time reaches duration; no final value is
            // set.
            time += Time.deltaTime;
            yield return null;
        }
        // Flips only when the loop completes, so a transition stopped by name leaves the slot
        // unchanged.
        activeRoomTexture = activeRoomTexture == 0 ? 1 : 0;
    }

    IEnumerator TransitionMaterial(Material material, float duration = 1f)
    {
        var time = 0f;
        var amount = 0f;
        var endAmount = 2f;
        // The current dissolve value is shifted by 1 to match the 0-to-2 range, so partly restored
        // scenery continues from where it is.
        var startAmount = 1f + material.GetFloat("_DissolveTime");

        while (time < duration)
        {
            amount = Easing.EaseInOutQuad(startAmount, endAmount, Mathf.Clamp01(time / duration)) - 1f;

            material.SetFloat("_DissolveTime", amount);
            time += Time.deltaTime;
            yield return null;
        }

        // Snaps to exactly 1, which RestoreScenery treats as restored.
        material.SetFloat("_DissolveTime", 1f);
    }

    IEnumerator TransitionLighting(Color fromColor, Color toColor, float duration = 10f)
    {
        var coefficients = new float[initialCoefficients.Length];
        var probeCount = LightmapSettings.lightProbes.count;
        // k times ambience is about 1.7725, so a white color multiplies each probe's first three
        // coefficients by about 1.7725.
        var k = 3.5449078f;
        var ambience = 0.5f;
        var time = 0f;
        
        while (time < duration)
        {
            var color = Color.Lerp(fromColor, toColor, Easing.EaseInOutQuad(0f, 1f, time / duration));
            // Copying from the baseline each frame stops the scaling from compounding across
            // frames.
            initialCoefficients.CopyTo(coefficients, 0);
            for (int i = probeCount - 1; i >= 0; i--)
            {
                int coefficientIndex = i * coefficientsPerProbe;
                coefficients[coefficientIndex + 0] *= color.r * k * ambience;
                coefficients[coefficientIndex + 1] *= color.g * k * ambience;
                coefficients[coefficientIndex + 2] *= color.b * k * ambience;
            }

            // The whole array is assigned back, which applies the new probe lighting.
            LightmapSettings.lightProbes.coefficients = coefficients;

            // Room tint is set to half the interpolated color.
            room.renderer.material.SetColor("_Tint", color * 0.5f);
            time += Time.deltaTime;
            yield return null;
        }
    }
}
