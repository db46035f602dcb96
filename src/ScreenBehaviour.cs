using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// The screens over the game (loading, menu, play, chapter end, ending, credits), the fade to
/// black in front of the GUI camera, and the taps that leave the menu, chapter and credits.
/// </summary>
public class ScreenBehaviour : MonoBehaviour
{
    // Only the last three screens take a tap; None is the black between a tap and play.
    enum Screens { None, Loading, Playing, Ending, Menu, Chapter, Credits }

    public GameObject loading;
    public Renderer fade;
    public TextMesh title;
    public GameObject reset;
    public bool canTransition;

    Screens screen;
    bool isFading, isPressed;

    bool CanTap
    {
        get { return !isFading && screen >= Screens.Menu; }
    }

    void Awake()
    {
        var touchController = TouchController.Instance;
        touchController.OnBegan += TouchBegan;
        touchController.OnEnded += TouchEnded;
    }

    // A tap must begin on a screen that takes it, so the touch ending on the Back button does not
    // also leave the chapter screen it opens.
    void TouchBegan(EmulatedTouch touch)
    {
        isPressed = CanTap;
    }

    void TouchEnded(EmulatedTouch touch)
    {
        if (!isPressed || !CanTap)
        {
            return;
        }
        isPressed = false;

        // A completed chapter on the chapter screen goes on to the next one; otherwise play
        // resumes where the game stands.
        var game = GameController.Instance;
        if (screen == Screens.Chapter && game.GetComponentsInChildren<ChapterBehaviour>().Any(c => c.name == title.text && c.IsCompleted))
        {
            game.StartChapter();
        }
        else
        {
            game.StartGameAsync();
        }
    }

    public void OnLoading()
    {
        Show(Screens.Loading, string.Empty);
        FadeTo(1f, 0f);
    }

    public void OnLoaded(string chapterName)
    {
        Show(Screens.Menu, chapterName);
        FadeTo(0f, 1f);
    }

    public void OnFadeOut(float duration)
    {
        screen = Screens.None;
        FadeTo(1f, duration);
    }

    public void OnPlayStart(float duration)
    {
        Show(Screens.Playing, string.Empty);
        FadeTo(0f, duration);
    }

    public void Reload()
    {
        Show(Screens.None, string.Empty);
    }

    public void OnRescramble()
    {
        StopAllCoroutines();
        StartCoroutine(Rescramble());
    }

    public void OnChapterEnd(string chapterName)
    {
        Show(Screens.Chapter, chapterName);
    }

    public void OnChapterStart()
    {
        Show(Screens.Playing, string.Empty);
    }

    public void OnGameEnd()
    {
        Show(Screens.Ending, string.Empty);
    }

    public void OnEndingStart()
    {
        Show(Screens.Credits, "Credits");
    }

    void Show(Screens shown, string text)
    {
        screen = shown;
        title.text = text;
        loading.SetActive(shown == Screens.Loading);
        canTransition = shown == Screens.Playing && !isFading;
    }

    void FadeTo(float alpha, float duration)
    {
        StopAllCoroutines();
        StartCoroutine(Fade(alpha, duration));
    }

    IEnumerator Rescramble()
    {
        screen = Screens.None;
        yield return StartCoroutine(Fade(1f, .25f));
        screen = Screens.Playing;
        yield return StartCoroutine(Fade(0f, .25f));
    }

    IEnumerator Fade(float alpha, float duration)
    {
        isFading = true;
        canTransition = false;
        var material = fade.material;
        var color = material.color;
        var from = color.a;
        for (var t = 0f; t < duration; t += Time.deltaTime)
        {
            color.a = Easing.EaseInOutQuad(from, alpha, t / duration);
            material.color = color;
            yield return null;
        }
        color.a = alpha;
        material.color = color;
        isFading = false;
        canTransition = screen == Screens.Playing;
    }
}
