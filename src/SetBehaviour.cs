/*
 * Spins a puzzle set with inertia from first-finger drags and two-finger twists, and eases it back
 * to its rest pose on request. Touch handlers add to a per-axis torque, which Update applies each
 * frame about the camera parent's axes and then multiplies by 0.93. A looping sound's volume
 * follows the size of that torque. The rotateSet flag gates both input and motion, and slice
 * rotation events, the undo coroutine and solving toggle it. Enable and Disable add and remove the
 * same handlers, so they are meant to be called in pairs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetBehaviour : MonoBehaviour
{
    private const float twistScale = 0.2f;
    private const float angularDrag = 0.93f;

    private float touchScale = 75f;

    protected internal Bounds bounds;
    protected internal float undoDuration = 1f;
    protected internal Vector3 rotationCenter = Vector3.zero;
    protected internal bool allTurnsUsed;
    private SliceBehaviour sliceBehaviour;
    private Quaternion initialRotation;
    private Vector3 initialPosition;
    private AudioSource audioSource;
    /// <summary>
    /// Degrees added per frame about the camera parent's right (x), up (y) and forward (z) axes.
    /// </summary>
    private Vector3 torque = Vector3.zero;
    private bool rotateSet = true;

    public void Awake()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.clip = Utils.LoadResource<AudioClip>("Audio/006224189");

        audioSource.loop = true;
        audioSource.volume = 0f;
    }

    public void Update()
    {
        if (torque.magnitude < float.Epsilon)
        {
            audioSource.volume = 0f;
            return;
        }

        if (rotateSet)
        {
            // Example: a torque.y of 10 turns the set 10 degrees this frame and then decays to
            // 9.3. After ten frames it is about 4.8.
            transform.RotateAround(rotationCenter, -Camera.main.transform.parent.transform.up, torque.y);
            transform.RotateAround(rotationCenter, Camera.main.transform.parent.transform.right, torque.x);
            transform.RotateAround(rotationCenter, -Camera.main.transform.parent.transform.forward, torque.z);
        }
        else
        {
            torque = Vector3.zero;
        }

        // A torque magnitude of 10 or more maps to the full volume of 0.3, and smaller values
        // scale down along the sine ease.
        audioSource.volume = Easing.EaseInOutSine(0f, 0.3f, Mathf.Clamp01(torque.magnitude / 10f));

        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }

        torque *= angularDrag;
    }

    public void Enable()
    {
        rotateSet = true;

        sliceBehaviour = GetComponentInChildren<SliceBehaviour>();
        sliceBehaviour.OnRotationBegan += OnSliceRotationBegan;
        sliceBehaviour.OnRotationEnded += OnSliceRotationEnded;
        sliceBehaviour.OnNegativeStepAngle += OnSliceNegativeStepAngle;
        sliceBehaviour.OnSolved += OnSolved;
        sliceBehaviour.Enable();

        var touch = TouchController.Instance;
        touch.OnMoved += TouchMoved;
        touch.OnTwist += Twisted;
    }

    public void Disable()
    {
        rotateSet = false;

        if (audioSource.isPlaying)
        {
            audioSource.Stop();
        }

        sliceBehaviour = GetComponentInChildren<SliceBehaviour>();
        sliceBehaviour.OnRotationBegan -= OnSliceRotationBegan;
        sliceBehaviour.OnRotationEnded -= OnSliceRotationEnded;
        sliceBehaviour.OnNegativeStepAngle -= OnSliceNegativeStepAngle;
        sliceBehaviour.OnSolved -= OnSolved;
        sliceBehaviour.Disable();

        var touch = TouchController.Instance;
        touch.OnMoved -= TouchMoved;
        touch.OnTwist -= Twisted;
    }

    /// <summary>
    /// A positive time also becomes the duration for later undos. Any running undo is cancelled and
    /// restarted from the current pose.
    /// </summary>
    public void UndoRotation(float time = 0)
    {
        if (time > 0f)
        {
            undoDuration = time;
        }

        StopAllCoroutines();
        StartCoroutine(EasedUndoRotation());
    }

    private IEnumerator EasedUndoRotation()
    {
        // Locking rotation makes Update discard torque and the touch handlers ignore input until
        // the ease ends.
        rotateSet = false;

        initialRotation = transform.localRotation;
        initialPosition = transform.localPosition;

        float time = 0f;
        float easedTime = 0f;

        // With a zero duration the loop is skipped and the pose snaps at once. The closing
        // assignments make the end pose exact however the last frame lands.
        while (time < undoDuration)
        {
            time += Time.deltaTime;
            easedTime = Easing.EaseInOutSine(0f, 1f, time / undoDuration);

            transform.localRotation = Quaternion.Slerp(initialRotation, Quaternion.identity, easedTime);
            transform.localPosition = Vector3.Slerp(initialPosition, Vector3.zero, easedTime);

            yield return null;
        }

        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;

        rotateSet = true;
    }

    private void OnSolved(SliceBehaviour slice)
    {
        StopAllCoroutines();
        rotateSet = false;
    }

    private void OnSliceRotationBegan(SliceBehaviour slice)
    {
        rotateSet = false;
    }

    private void OnSliceRotationEnded(SliceBehaviour slice)
    {
        rotateSet = true;
    }

    private void OnSliceNegativeStepAngle(SliceBehaviour slice)
    {
        rotateSet = true;
    }

    private void Twisted(EmulatedTouch touch)
    {
        if (!rotateSet)
        {
            return;
        }

        torque.z = torque.z + TouchController.Instance.TwistDeltaAngle * twistScale;
    }

    private void TouchMoved(EmulatedTouch touch)
    {
        if (TouchController.Instance.IsTwisting)
        {
            return;
        }

        if (touch.fingerId == 0 && rotateSet && touch.deltaTime > 0f && touch.deltaPosition.magnitude > 0f)
        {
            // Sensitivity drops from 75 to 5 once all turns are used.
            touchScale = allTurnsUsed ? 5 : 75;
            // Rescales the touch movement to this frame's duration. Example: a 100-pixel
            // horizontal move on a 1000-pixel-wide screen at equal times adds 100/1000*75 = 7.5 to
            // torque.y.
            Vector2 delta = touch.deltaPosition * Time.deltaTime / touch.deltaTime;

            torque.x = torque.x + delta.y / Screen.height * touchScale;
            torque.y = torque.y + delta.x / Screen.width * touchScale;
        }
    }

    protected internal void EndGame()
    {
        // Adding a Rigidbody hands the set over to the physics engine.
        gameObject.AddComponent<Rigidbody>();
    }
}
