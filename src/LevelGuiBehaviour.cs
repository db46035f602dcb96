/*
 * Places two 3D GUI buttons near the screen edge and turns first-finger taps on them into game
 * actions. Awake finds the GUI camera, subscribes to the touch controller and positions the
 * buttons. A press counts only when the begin ray hits either button. The release then raycasts
 * again and calls the game controller for whichever button lies under the finger.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class LevelGuiBehaviour : MonoBehaviour
{
    public Camera camera;

    public Transform chapterButton;
    public Transform rescrambleButton;

    private bool isHit;
    private RaycastHit[] hits;
    private float lineLength = 2f;

    public void Awake()
    {
        camera = GameObject.Find("GuiCamera").camera;

        var touch = TouchController.Instance;
        touch.OnBegan += TouchBegan;
        touch.OnEnded += TouchEnded;

        chapterButton.position = GetPosition(0f);
        rescrambleButton.position = GetPosition(1f);

        chapterButton.Rotate(Vector3.forward, 180f);
        rescrambleButton.Rotate(Vector3.forward, 180f);
    }

    private Vector3 GetPosition(float index)
    {
        // Index 0 gives an offset of -1 and index 1 gives +1, so the two buttons sit evenly on
        // either side of the centre of their row or column.
        float offset = (index * 2) + 1 - lineLength;

        // When width over height exceeds 1.35, the buttons stack near the right edge 2.5 units
        // apart vertically. Otherwise they sit side by side near the bottom, 3 units apart.
        if (Utils.ScreenWidth / Utils.ScreenHeight > 1.35f)
        {
            return new Vector3(Utils.ScreenTopRight.x - Utils.ScreenWidth * 0.05f, Utils.ScreenTopRight.y - Utils.ScreenHeight * 0.5f + offset * 1.25f + 0.5f, Utils.ScreenTopRight.z - 0.2f);
        }
        else
        {
            return new Vector3(Utils.ScreenTopRight.x - Utils.ScreenWidth * 0.5f + offset * 1.5f, Utils.ScreenTopRight.y - Utils.ScreenHeight * 0.925f, Utils.ScreenTopRight.z - 0.2f);
        }
    }

    public void TouchBegan(EmulatedTouch touch)
    {
        if (touch.fingerId == 0)
        {
            Ray ray = camera.ScreenPointToRay(touch.position);
            hits = Physics.RaycastAll(ray, Mathf.Infinity);

            for (int i = hits.Length - 1; i >= 0; i--)
            {
                RaycastHit hit = hits[i];

                switch (hit.transform.name)
                {
                    case "ChapterButton":
                    case "RescrambleButton":
                        isHit = true;
                        break;
                }
            }
        }
    }

    public void TouchEnded(EmulatedTouch touch)
    {
        // Only a release that follows a press on a button does anything, and the flag is cleared
        // before the finger check.
        if (!isHit)
        {
            return;
        }
        isHit = false;

        if (touch.fingerId == 0)
        {
            Ray ray = camera.ScreenPointToRay(touch.position);
            hits = Physics.RaycastAll(ray, Mathf.Infinity);

            for (int i = hits.Length - 1; i >= 0; i--)
            {
                RaycastHit hit = hits[i];

                switch (hit.transform.name)
                {
                    case "ChapterButton":
                        GameController.Instance.OnChapterBackHit();
                        break;
                    case "RescrambleButton":
                        GameController.Instance.OnRescrambleHit();
                        break;
                }
            }
        }
    }
}
