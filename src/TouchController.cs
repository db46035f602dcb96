/*
 * Turns input into events each frame. Every real touch is raised under its phase, and the left
 * mouse button stands in as finger 0 while no touch is down. With two or more touches, the turn of
 * the line between the first two fingers is tracked as TwistDeltaAngle, and OnTwist is raised when
 * it changes. The events start as empty delegates, so raising them needs no null check.
 */
using UnityEngine;

public class TouchController : MonoSingleton<TouchController>
{
    public delegate void TouchEventHandler(EmulatedTouch touch);

    public event TouchEventHandler OnBegan = delegate { };
    public event TouchEventHandler OnMoved = delegate { };
    public event TouchEventHandler OnStationary = delegate { };
    public event TouchEventHandler OnEnded = delegate { };
    public event TouchEventHandler OnTwist = delegate { };

    private Vector2 lastMousePosition;
    /// <summary>
    /// wasTwisting tells whether lastTwistAngle holds the previous frame's angle.
    /// </summary>
    private bool wasTwisting;
    private float lastTwistAngle;

    public bool IsTwisting
    {
        // Any two fingers count, whatever their phase.
        get { return Input.touchCount >= 2; }
    }

    public float TwistDeltaAngle { get; private set; }

    private void Update()
    {
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);
            Raise(new EmulatedTouch(touch.fingerId, touch.position, touch.deltaPosition, touch.deltaTime, touch.tapCount, touch.phase));
        }

        // Mouse input is read only while no finger touches.
        if (Input.touchCount == 0)
        {
            UpdateMouse();
        }

        // Runs after the touch events, so their handlers still see the previous frame's
        // TwistDeltaAngle.
        UpdateTwist();
    }

    // The left mouse button plays finger 0.
    private void UpdateMouse()
    {
        Vector2 position = Input.mousePosition;
        // The last position only updates on frames without touches, so the first mouse frame after
        // touching measures from an older position.
        var delta = position - lastMousePosition;
        lastMousePosition = position;

        var down = Input.GetMouseButtonDown(0);
        if (down)
        {
            // A press always starts with a zero delta.
            RaiseMouse(position, Vector2.zero, TouchPhase.Began);
        }
        // A press and release within one frame raise Began, then Ended.
        if (Input.GetMouseButtonUp(0))
        {
            RaiseMouse(position, delta, TouchPhase.Ended);
        }
        else if (!down && Input.GetMouseButton(0))
        {
            // The press frame is excluded, so the button being held raises Moved or Stationary
            // only from the next frame on.
            RaiseMouse(position, delta, delta.magnitude > 0f ? TouchPhase.Moved : TouchPhase.Stationary);
        }
    }

    private void RaiseMouse(Vector2 position, Vector2 delta, TouchPhase phase)
    {
        // The mouse is always finger 0 with a tap count of 1.
        Raise(new EmulatedTouch(0, position, delta, Time.deltaTime, 1, phase));
    }

    private void UpdateTwist()
    {
        TwistDeltaAngle = 0f;
        if (!IsTwisting)
        {
            // Cleared so the next twist starts from a fresh angle instead of a stale one.
            wasTwisting = false;
            return;
        }

        var touch = Input.GetTouch(0);
        var line = Input.GetTouch(1).position - touch.position;
        // Angle in degrees of the line from finger 0 to finger 1.
        var angle = Mathf.Atan2(line.y, line.x) * Mathf.Rad2Deg;
        if (wasTwisting)
        {
            // DeltaAngle wraps around, so going from 170 to -170 gives 20, not -340.
            TwistDeltaAngle = Mathf.DeltaAngle(lastTwistAngle, angle);
        }
        wasTwisting = true;
        lastTwistAngle = angle;

        // The first frame of a twist has no delta and raises nothing.
        if (TwistDeltaAngle != 0f)
        {
            // Carries finger 0's touch; the angle change itself is read from TwistDeltaAngle.
            OnTwist(new EmulatedTouch(touch.fingerId, touch.position, touch.deltaPosition, touch.deltaTime, touch.tapCount, touch.phase));
        }
    }

    private void Raise(EmulatedTouch touch)
    {
        switch (touch.phase)
        {
            case TouchPhase.Began:
                OnBegan(touch);
                break;
            case TouchPhase.Moved:
                OnMoved(touch);
                break;
            case TouchPhase.Stationary:
                OnStationary(touch);
                break;
            // Ended and Canceled both end up here.
            default:
                OnEnded(touch);
                break;
        }
    }
}
