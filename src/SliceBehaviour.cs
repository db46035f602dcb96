/*
 * Turns a slice of cube pieces under single-finger touch, snaps it to a step angle and detects
 * when every piece shares one rotation. TouchBegan picks the nearest piece under a resampled touch
 * point. The first usable TouchMoved builds a RotationProcess from the drag and the touched face,
 * collects that slice's pieces and parents them under this transform, and each later move rotates
 * it. TouchEnded snaps the angle and hands a RotationState to the RotateSlice coroutine, which
 * eases to it, returns the pieces to the parent and runs CheckSolved, which may start the reset
 * and dissolve coroutines. Enable subscribes to TouchController events and Disable removes them;
 * audio volume and pitch follow the per-frame rotation angle.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;

public class SliceBehaviour : MonoBehaviour {
    public delegate void SliceBehaviourEventHandler(SliceBehaviour sliceBehaviour);
    /// <summary>
    /// Each event starts with an empty handler, so raising it needs no null check even when nobody
    /// has subscribed.
    /// </summary>
    public event SliceBehaviourEventHandler OnRotationStateUpdated = (sliceBehaviour) => { };
    public event SliceBehaviourEventHandler OnRotationStateUnupdated = (sliceBehaviour) => { };
    public event SliceBehaviourEventHandler OnRotationProcessBuilt = (sliceBehaviour) => { };
    public event SliceBehaviourEventHandler OnRotationStateApplied = (sliceBehaviour) => { };
    public event SliceBehaviourEventHandler OnSolved = (sliceBehaviour) => { };
    public event SliceBehaviourEventHandler OnRotationBegan = (sliceBehaviour) => { };
    public event SliceBehaviourEventHandler OnRotationEnded = (sliceBehaviour) => { };
    public event SliceBehaviourEventHandler OnNegativeStepAngle = (sliceBehaviour) => { };

	/// <summary>
	/// Slices hold indices into this array, and pieces[0] is the reference rotation for
	/// CheckSolved.
	/// </summary>
	protected internal PieceBehaviour[] pieces = new PieceBehaviour[0];
	/// <summary>
	/// Per-axis snap step in degrees, indexed by (int)Axes; -1 blocks turns on that axis, and a
	/// step below float.Epsilon snaps that axis to 0.
	/// </summary>
	protected internal Vector3 axisStepAngles;

	protected internal Material pieceMaterial;
	protected internal Material pieceMaterialLow;
	/// <summary>
	/// When set, UpdateRotationProcess uses minimumTouchScale, so the same drag turns the slice far
	/// less.
	/// </summary>
	protected internal bool allTurnsUsed;

	public float duration = 3.0f;
	public RotationState rotationState;

    /// <summary>
    /// Update multiplies torque by this every frame, so 0.5 becomes 0.0005 one frame later.
    /// </summary>
    private const float angularDrag = 0.001f;
	public float touchScale;
	/// <summary>
	/// Number of extra jittered rays cast by ResampleTouch, each offset inside a circle of DPI/4
	/// pixels around the touch.
	/// </summary>
	private int touchSampleCount = 9;	
    private float touchSamplingDistribution = Utils.DPI / 4;

	private Transform parentTransform;
	private PieceBehaviour touchedPiece;

	private RotationProcess rotationProcess;
    private Vector3 torque = Vector3.zero;
    /// <summary>
    /// True while slice pieces are parented to this transform.
    /// </summary>
    private bool enabledSlice = false;
	
	private AudioSource audioSource = new AudioSource();
    private float audioTouchTime;

    /// <summary>
    /// Set by CheckSolved and cleared by Enable; while true RotateSlice does nothing and
    /// EnableSlice starts from pieces[0]'s rotation.
    /// </summary>
    private bool isSolved = false;
	/// <summary>
	/// TransitionShader animates _DissolveTime from initialDissolveTime up to this value.
	/// </summary>
	private float finalDissolveTime = 1.0f;
	private float initialDissolveTime = -0.2f;

    public float maximumTouchScale {
        get; private set;
    }
    public float minimumTouchScale {
        get; private set;
    }

    /// <summary>
    /// Builds the looping audio source, which only starts from PlayAudio or PlayEasedAudio, and
    /// sets the touch scale range 10 to 325, starting at the maximum.
    /// </summary>
    public void Awake() {
        AudioClip audioClip = Utils.LoadResource<AudioClip>("Audio/008597376");
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.loop = true;
        audioSource.playOnAwake = false;
        audioSource.clip = audioClip;

        minimumTouchScale = 10f;
        maximumTouchScale = 325f;
        touchScale = maximumTouchScale;
    }

    /// <summary>
    /// Torque decays here; TouchEnded reads it to tell a flick from a slow drag.
    /// </summary>
    public void Update() {
        if (torque.magnitude < float.Epsilon) {
            return;
        }

        torque *= angularDrag;
    }

    /// <summary>
    /// Each call adds the four handlers again, so it should be paired with a single Disable.
    /// </summary>
    public void Enable() {
        isSolved = false;

        TouchController touchController = TouchController.Instance;
        touchController.OnBegan += TouchBegan;
        touchController.OnStationary += TouchStationary;
        touchController.OnMoved += TouchMoved;
        touchController.OnEnded += TouchEnded;
        touchScale = maximumTouchScale;
    }

    public void Disable() {
        TouchController touchController = TouchController.Instance;
        touchController.OnBegan -= TouchBegan;
        touchController.OnStationary -= TouchStationary;
        touchController.OnMoved -= TouchMoved;
        touchController.OnEnded -= TouchEnded;
    }

	// guarantees a piece is touched, if possible
	public EmulatedTouch ResampleTouch(EmulatedTouch touch, Collider[] colliders, Camera camera) {
        // Gathers hits from the exact touch point plus touchSampleCount jittered points. Rays that
        // miss every collider add nothing, and with no hits the touch comes back unchanged.
        List<RaycastHit> hits = new List<RaycastHit>(touchSampleCount);

		Vector2 touchPosition = touch.position;
		Ray touchRay = camera.ScreenPointToRay(touchPosition);

        RaycastHit hit = new RaycastHit();
		foreach (Collider collider in colliders) {
			if (!collider.Raycast(touchRay, out hit, Mathf.Infinity)) {
				continue;
			}

			hits.Add(hit);
		}

		for (int i = 0; i < touchSampleCount; ++i) {
            touchPosition = touch.position + UnityEngine.Random.insideUnitCircle * touchSamplingDistribution;
			touchRay = camera.ScreenPointToRay(touchPosition);

			foreach (Collider collider in colliders) {
				if (!collider.Raycast(touchRay, out hit, Mathf.Infinity)) {
					continue;
				}

				hits.Add(hit);
			}
		}

        if (hits.Count == 0) {
            return touch;
        }

        // Hits are grouped by the axis and sign of their face normal, and the largest group's
        // first hit wins; with 6 hits on an up face and 4 on a forward face, the first up hit is
        // used. On a tie, the group met first wins, since GroupBy keeps order and
        // OrderByDescending is stable.
        RaycastHit sampledHit = hits.GroupBy(h => new Tuple<Axes, Directions>(h.normal.GetAxis(), h.normal.GetDirection())).OrderByDescending(g => g.Count()).Select(g => g.First()).First();

		// Only the position changes; finger id, delta, time, tap count and phase are copied.
		EmulatedTouch resampledTouch = new EmulatedTouch(touch.fingerId, camera.WorldToScreenPoint(sampledHit.point), 
                                                         touch.deltaPosition, touch.deltaTime, touch.tapCount, touch.phase);
		return resampledTouch;
	}

	/// <summary>
	/// Only finger 0 is handled. The piece nearest the camera along the resampled ray becomes
	/// touchedPiece, and audio and OnRotationBegan start only when something was hit.
	/// </summary>
	public void TouchBegan(EmulatedTouch touch) {
		if (touch.fingerId != 0) {
			return;
		}

		touchedPiece = null;
        torque = Vector3.zero;

        EmulatedTouch resampledTouch = ResampleTouch(touch, pieces.Select(x => x.collider).ToArray(), Camera.main);
		Ray touchRay = Camera.main.ScreenPointToRay(resampledTouch.position);
        RaycastHit hit;
        List<Tuple<RaycastHit, PieceBehaviour>> hitSamples = new List<Tuple<RaycastHit, PieceBehaviour>>(pieces.Length);

        foreach (PieceBehaviour piece in pieces) {
			if (!piece.collider.Raycast(touchRay, out hit, Mathf.Infinity)) {
				continue;
			}

            hitSamples.Add(Tuple.Create(hit, piece));
        }

        if (hitSamples.Count > 0) {
            touchedPiece = hitSamples.OrderBy(h => h.Item1.distance).First().Item2;
            BeginAudio();
            OnRotationBegan(this);
        }

		if (touchedPiece && rotationState != null) {
			// A rotation still easing from the last touch is finished at once. StartCoroutine runs
			// RotateSlice up to its first yield, and with easeTime 0 there is none, so the snap,
			// DisableSlice and OnRotationStateApplied all happen inside this call.
			ApplyRotationState(rotationState, 0f, easing: Easing.Linear);
		}
	}

    public void TouchStationary(EmulatedTouch touch) {
        if (touch.fingerId != 0) {
            return;
        }

        PauseAudio();
    }

    public void TouchMoved(EmulatedTouch touch) {
		// Moves with no time or no distance are dropped, which also keeps the division by
		// touch.deltaTime in UpdateRotationProcess away from zero.
		if (touch.fingerId != 0 || touchedPiece == null || touch.deltaTime <= 0 || touch.deltaPosition.magnitude <= 0) {
			return;
		}

		UpdateRotationProcess(touch);
        PlayAudio();
    }
	
	public void TouchEnded(EmulatedTouch touch) {
		if (touch.fingerId != 0 || touchedPiece == null) {
			return;
        }

        if (rotationProcess != null) {
            // Torque from earlier frames has been cut by 0.001 per frame, so this test mostly
            // reflects the latest drag.
            bool isFlick = torque.magnitude > 0.03f;
            // A touch that ended without a built rotation process skips snapping and only raises
            // OnRotationEnded and stops audio.
            BuildRotationState(isFlick);

            ApplyRotationState(rotationState, 1f, easing: Easing.EaseOutElastic);
            rotationProcess = null;
            touchedPiece = null;
        }

        OnRotationEnded(this);
        EndAudio();
	}

    /// <summary>
    /// Rewinds the clip and resets pitch without playing; PlayAudio starts playback on the first
    /// move.
    /// </summary>
    private void BeginAudio() {
        audioTouchTime = Time.time;
        audioSource.time = 0;
        audioSource.pitch = 1;
    }

    /// <summary>
    /// Within 0.2 s of the last move the volume eases toward 0; 0.1 s after, the blend factor is
    /// 0.5. Once the linger time has passed, volume and pitch drop to 0 and the clip pauses.
    /// </summary>
    private void PauseAudio() {
        const float lingerDuration = 0.2f;
        float noTouchDuration = Time.time - audioTouchTime;

        if (noTouchDuration < lingerDuration) {
            audioSource.volume = Easing.EaseInOutQuad(audioSource.volume, 0, Mathf.Clamp01(noTouchDuration / lingerDuration));
        } else {
            audioTouchTime = Time.time;
            audioSource.volume = 0;
            audioSource.pitch = 0;

            if (audioSource.isPlaying) {
                audioSource.Pause();
            }
        }
    }

    private void PlayAudio() {
        audioTouchTime = Time.time;

        if (rotationProcess != null) {
            // deltaAngle is clamped to 0..6 degrees before mapping, so 3 degrees gives a blend
            // factor of 0.5 between the volume and pitch bounds.
            audioSource.volume = Easing.EaseInOutSine(0.2f, 0.6f, Mathf.Clamp01(rotationProcess.deltaAngle / 6f));
            audioSource.pitch = Easing.EaseInOutCirc(0.8f, 1.1f, Mathf.Clamp01(rotationProcess.deltaAngle / 6f));
        }

        if (!audioSource.isPlaying) {
            audioSource.Play();
        }
    }

    /// <summary>
    /// Called once per frame by RotateSlice with that frame's angle step; steps under 0.05 degrees
    /// silence the sound, and steps above 1 are clamped to 1.
    /// </summary>
    private void PlayEasedAudio(float deltaAngle) {
        if (deltaAngle < 0.05f) {
            audioSource.volume = 0;
            audioSource.pitch = 0;
        } else {
            audioSource.volume = Easing.EaseInOutSine(0.4f, 0.6f, Mathf.Clamp01(deltaAngle));
            audioSource.pitch = Easing.EaseInOutCirc(0.8f, 1.1f, Mathf.Clamp01(deltaAngle));
        }

        if (!audioSource.isPlaying) {
            audioSource.Play();
        }
    }

    private void EndAudio() {
        if (audioSource.isPlaying) {
            audioSource.Stop();
        }
    }

    #region slice

    /// <summary>
    /// Rotates this transform by the angle between its current and target local rotations about the
    /// state's axis. Each frame adds only the change in eased angle, so the steps sum to deltaAngle
    /// when t reaches easeTime. The final assignment then sets the exact target, whatever the
    /// easing overshoot or frame drift.
    /// </summary>
    private IEnumerator RotateSlice(float easeTime, Easing.EasingFunction easing) {
        if (isSolved) {
            yield break;
        }

        // After an undo or redo the slice may not be parented yet, so its pieces are attached
        // here.
        if (!enabledSlice) {
            EnableSlice(rotationState.slice);
        }

        Quaternion targetRotation = rotationState.targetRotation;

        if (easeTime > 0f) {
            Vector3 rotationVector = rotationState.GetRotationVector();
            Quaternion initialRotation = transform.localRotation;
            
            float t = 0.0f;
            float easeAngle = 0.0f;
            float prevAngle = 0.0f;
            float rotationAngle = 0.0f;

            float deltaAngle = Quaternion.Angle(initialRotation, targetRotation);
            // Both signs of the axis are tried from the initial rotation and then undone, and the
            // one landing closer to the target is kept.
            transform.Rotate(rotationVector, deltaAngle);

            Quaternion positiveRotation = transform.localRotation;
            transform.localRotation = initialRotation;
            transform.Rotate(-1 * rotationVector, deltaAngle);
            Quaternion negativeRotation = transform.localRotation;
            transform.localRotation = initialRotation;

            if (Quaternion.Angle(positiveRotation, targetRotation) > Quaternion.Angle(negativeRotation, targetRotation)) {
                rotationVector *= -1;
            }

            while (t < easeTime) {
                t += Time.deltaTime;

                easeAngle = easing(0f, deltaAngle, Mathf.Clamp01(t / easeTime));
                rotationAngle = easeAngle - prevAngle;
                
                transform.Rotate(rotationVector, rotationAngle);
                PlayEasedAudio(rotationAngle);
                prevAngle = easeAngle;
                yield return null;
            }
        }

        EndAudio();

        transform.localRotation = targetRotation;

        // Pieces go back to the parent and CheckSolved runs before OnRotationStateApplied, whose
        // listeners see rotationState as null.
        DisableSlice();
        rotationState = null;

        OnRotationStateApplied(this);
    }

    /// <summary>
    /// Axes.None states are ignored. StopAllCoroutines also ends any running EasedRotationReset or
    /// TransitionShader on this behaviour.
    /// </summary>
    public void ApplyRotationState(RotationState rotationState, float easeTime, Easing.EasingFunction easing, bool isUndoOrRedo = false) {
        if (rotationState.axis == Axes.None) {
            return;
        }

        StopAllCoroutines();

        // For undo or redo, a pending state is first completed instantly, synchronously as in
        // TouchBegan, before the new one starts.
        if (isUndoOrRedo && this.rotationState != null) {
            StartCoroutine(RotateSlice(0f, Easing.Linear));
        }

        this.rotationState = rotationState;
        StartCoroutine(RotateSlice(easeTime, easing));
    }

    /// <summary>
    /// Snaps the local Euler angle on the process axis to the nearest multiple of its step. A flick
    /// first turns half a step further along the current direction: with step 90 and angle 30, a
    /// drag rounds 30/90 to 0 and gives 0, while a flick rounds 75/90 to 1 and gives 90.
    /// </summary>
    private void BuildRotationState(bool isFlick = false) {
        int axisIndex = (int)rotationProcess.axis;
        float angle = axisStepAngles[axisIndex];

        Vector3 angles;
        if (isFlick) {
            Quaternion rotation = transform.localRotation;
            transform.Rotate(rotationProcess.currentDirection, angle * 0.5f);
            angles = transform.localEulerAngles;
            transform.localRotation = rotation;
        } else {
            angles = transform.localEulerAngles;
        }

		if (angle < float.Epsilon) {
			angles[axisIndex] = 0f;
		} else {
			angles[axisIndex] = Mathf.Round(angles[axisIndex] / angle) * angle;
		}

        Quaternion quaternion = Quaternion.Euler(angles);
        rotationState = new RotationState(rotationProcess, quaternion);

        // Which event fires depends only on RotationState.IsNewRotation.
        if (rotationState.IsNewRotation()) {
            OnRotationStateUpdated(this);
        } else {
            OnRotationStateUnupdated(this);
        }
    }

    /// <summary>
    /// The start ray uses the resampled position minus its delta and the end ray the position
    /// itself; both are tested only against the touched piece's box collider.
    /// </summary>
    private void GetHits(EmulatedTouch touch, out RaycastHit hitStart, out RaycastHit hitEnd) {
        EmulatedTouch resampledTouch = ResampleTouch(touch, pieces.Select(x => x.collider).ToArray(), Camera.main);
		Ray touchRayStart = Camera.main.ScreenPointToRay(resampledTouch.position - resampledTouch.deltaPosition);
		Ray touchRayEnd = Camera.main.ScreenPointToRay(resampledTouch.position);

        touchedPiece.boxCollider.Raycast(touchRayStart, out hitStart, Mathf.Infinity);
        // An end ray that misses the touched piece is taken where it meets the plane of the touched face.
        if (!touchedPiece.boxCollider.Raycast(touchRayEnd, out hitEnd, Mathf.Infinity)) {
            hitEnd = hitStart;
            // Ray-plane intersection: distance along the ray is dot(hitStart.point - origin,
            // normal) / dot(direction, normal).
            hitEnd.point = touchRayEnd.origin + touchRayEnd.direction * (Vector3.Dot(hitStart.point - touchRayEnd.origin, hitStart.normal) / Vector3.Dot(touchRayEnd.direction, hitStart.normal));
        }
    }

    private Vector3 GetMoveDirection(RaycastHit hitStart, RaycastHit hitEnd) {
        Vector3 rawMoveDirection = hitEnd.point - hitStart.point;
        // The drag vector is expressed in the parent's space before Generalize is applied.
        rawMoveDirection = transform.parent.InverseTransformDirection(rawMoveDirection);

        return rawMoveDirection.normalized.Generalize();
    }

    /// <summary>
    /// Every early return leaves rotationProcess null, so UpdateRotationProcess retries on the next
    /// move.
    /// </summary>
    private void BuildRotationProcess(EmulatedTouch touch) {
        RaycastHit hitStart, hitEnd;
        GetHits(touch, out hitStart, out hitEnd);

        Vector3 moveDirection = GetMoveDirection(hitStart, hitEnd).normalized;
        if (moveDirection.magnitude < float.Epsilon) {
            return;
        }

        Vector3 hitNormal = transform.InverseTransformDirection(hitStart.normal).normalized;
        if (hitNormal.magnitude < float.Epsilon) {
            return;
        }

        // The turn axis is perpendicular to the drag and the face; dragging along local x on a
        // face with normal y gives cross(x, y) = z.
        Vector3 axis = Vector3.Cross(moveDirection, hitNormal).normalized;
        if (axis.magnitude < float.Epsilon) {
            return;
        }

        Axes axisIndex = axis.GetAxis();
        if (axisIndex == Axes.None) {
            return;
        }

        // A step of -1 raises OnNegativeStepAngle and clears touchedPiece, so TouchMoved ignores
        // this touch until the next TouchBegan.
        if (axisStepAngles[(int)axisIndex] == -1) {
            OnNegativeStepAngle(this);
            touchedPiece = null;
            return;
        }

        int[] slice = GetSlice(moveDirection, hitNormal);
        if (slice.Length == 0) {
            return;
        }

		// Two points on either side of the centre, along the face tangent that the turn moves, are
		// projected to the screen and back onto the near clip plane; their difference is the
		// screen-aligned drag that matches the turn.
		axis = axisIndex.GetVector3().normalized;
		Vector3 projectedLocalHitNormal = transform.InverseTransformDirection(hitEnd.normal).normalized;
		Vector3 idealDirectionVector = Vector3.Cross(axis, projectedLocalHitNormal);
		Vector3 idealPivot = transform.TransformPoint(idealDirectionVector);
		Vector3 idealPivotInverse = transform.TransformPoint(-1f * idealDirectionVector);
		
		Vector3 screenPivot = Camera.main.WorldToScreenPoint(idealPivot);
		Vector3 screenPivotInverse = Camera.main.WorldToScreenPoint(idealPivotInverse);
		
		Vector3 worldPivot = Camera.main.ScreenToWorldPoint(new Vector3(screenPivot.x, screenPivot.y, Camera.main.nearClipPlane));
		Vector3 worldPivotInverse = Camera.main.ScreenToWorldPoint(new Vector3(screenPivotInverse.x, screenPivotInverse.y, Camera.main.nearClipPlane));
		
		Vector3 idealDirection = (worldPivot - worldPivotInverse).normalized;

		Vector3 normal = transform.TransformPoint(projectedLocalHitNormal);
		// A trial 10-degree turn shows which way a point on the face normal moves; the transform
		// is then set back to identity.
		transform.Rotate(axis, 10f);
		Vector3 rotatedNormal = transform.TransformPoint(projectedLocalHitNormal);
		Vector3 rotatedIdealDirection = (normal - rotatedNormal).normalized;
		transform.localRotation = Quaternion.identity;
        
        Directions overallIdealDirection;
        // Forward means the trial turn moves the point along idealDirection.
        if (Vector3.Dot(idealDirection, rotatedIdealDirection) > 0) {
            overallIdealDirection = Directions.Forward;
        } else {
            overallIdealDirection = Directions.Backward;
        }
		
        // transform.localRotation is identity here, having just been reset above.
        rotationProcess = new RotationProcess(slice, transform.localRotation, idealDirection, axisIndex, overallIdealDirection);
		OnRotationProcessBuilt(this);
    }

    private void UpdateRotationProcess(EmulatedTouch touch) {
        if (rotationProcess == null) {
            BuildRotationProcess(touch);
        }

        if (rotationProcess == null) {
            return;
        }

        // The slice is parented only once per rotation; DisableSlice clears the flag.
        if (!enabledSlice) {
            EnableSlice(rotationProcess.slice);
        }

        touchScale = allTurnsUsed ? minimumTouchScale : maximumTouchScale;

        // The touch delta is scaled by frame time over touch time. exp(d/size) - 1 is close to
        // d/size for small drags: a move of a tenth of the screen height gives about 0.105, times
        // 325 is about 34 before the sign flip.
        Vector2 deltaPositionPerSecond = (touch.deltaPosition * Time.deltaTime) / (touch.deltaTime);
        float pitch = Mathf.Exp(deltaPositionPerSecond.y / Screen.height) - 1;
        float yaw = Mathf.Exp(deltaPositionPerSecond.x / Screen.width) - 1;
        
        Vector3 deltaRotation = (new Vector3(pitch, yaw, 0)) * touchScale * -1;
        // Torque stores the x and y components swapped relative to deltaRotation.
        torque.x += deltaRotation.y;
        torque.y += deltaRotation.x;

        // The magnitude is never negative; the turn direction comes from the sign of snapAngles
        // below.
        rotationProcess.deltaAngle = deltaRotation.magnitude;
        
		Vector3 snapAngles = rotationProcess.GetRotationVector();

		Vector3 worldTouchPositionStart = Camera.main.ScreenToWorldPoint(
            new Vector3(
                touch.position.x - touch.deltaPosition.x,
                touch.position.y - touch.deltaPosition.y,
                Camera.main.nearClipPlane
        ));
		Vector3 worldTouchPositionEnd = Camera.main.ScreenToWorldPoint(
            new Vector3(
                touch.position.x,
                touch.position.y,
                Camera.main.nearClipPlane
        ));
		Vector3 worldMoveDirection = (worldTouchPositionEnd - worldTouchPositionStart).normalized;
		// A drag along idealDirection flips the rotation vector, so the slice turns with the
		// finger.
		if (Vector3.Dot(rotationProcess.idealDirection, worldMoveDirection) > 0) {
			snapAngles *= -1;
		}
		rotationProcess.currentDirection = snapAngles;

        transform.Rotate(snapAngles, rotationProcess.deltaAngle);
    }

    /// <summary>
    /// This transform is reset before pieces are attached, so each piece keeps its world pose under
    /// a known base; setting parent keeps world position and rotation.
    /// </summary>
    private void EnableSlice(int[] slice) {
        if (isSolved) {
            transform.localRotation = pieces[0].transform.localRotation;
        } else {
            transform.localRotation = Quaternion.identity;
        }

        for (int i = slice.Length - 1; i >= 0; --i) {
            int index = slice[i];
            PieceBehaviour piece = pieces[index];
            piece.transform.parent = transform;
        }
        
        enabledSlice = true;
    }

    /// <summary>
    /// Every piece, not only the slice, returns to the parent with scale 1 and each Euler angle
    /// rounded to a whole degree. That rounding removes drift, so CheckSolved's near-exact
    /// comparison can succeed.
    /// </summary>
    private void DisableSlice(bool checkSolved = true) {
        for (int i = pieces.Length - 1; i >= 0; --i) {
            PieceBehaviour piece = pieces[i];
            piece.transform.parent = transform.parent;
            piece.transform.localScale = new Vector3(1, 1, 1);

            Vector3 angles = piece.transform.localEulerAngles;
            for (int j = 2; j >= 0; j--) {
                angles[j] = Mathf.Round(angles[j]);
            }
            piece.transform.localRotation = Quaternion.Euler(angles);
        }

        transform.localRotation = Quaternion.identity;
        enabledSlice = false;

        if (checkSolved) {
            CheckSolved();
        }
    }
    
	/// <summary>
	/// Starts from the touched piece, adds pieces crossed by a line along the face normal, then
	/// from each of those adds pieces along the drag direction. On a 3x3 grid this gives the
	/// 3-piece column plus two more from each row, the 9 pieces of the layer. The loop count is
	/// fixed first, so pieces added by the drag pass are not expanded again, and an index can
	/// appear twice.
	/// </summary>
	public int[] GetSlice(Vector3 moveDirection, Vector3 hitNormal, PieceBehaviour touchedPiece = null) {
        if (touchedPiece == null) {
            touchedPiece = this.touchedPiece;
        }
		
		List<int> slice = new List<int>(pieces.Length);
        int index = new List<PieceBehaviour>(pieces).IndexOf(touchedPiece);
        slice.Add(index);

        UpdateSlice(slice, touchedPiece, transform.TransformDirection(hitNormal));
        for (int i = slice.Count - 1; i >= 0; --i) {
            index = slice[i];
            PieceBehaviour piece = pieces[index];
            UpdateSlice(slice, piece, transform.TransformDirection(moveDirection));
        }

        return slice.ToArray();
    }

    /// <summary>
    /// Casts both ways from the piece's slicePoint in world space and adds every other piece whose
    /// box collider is crossed; the debug rays show in the editor for 2 seconds.
    /// </summary>
    private void UpdateSlice(List<int> slice, PieceBehaviour piece, Vector3 direction) {
        Vector3 origin = piece.transform.TransformPoint(piece.slicePoint);
        Ray rayA = new Ray(origin, direction);
        Ray rayB = new Ray(origin, -1f * direction);

        Debug.DrawRay(rayA.origin, rayA.direction, Color.yellow, 2f);
        Debug.DrawRay(rayB.origin, rayB.direction, Color.white, 2f);

        RaycastHit hit;
        for (int i = 0; i < pieces.Length; ++i) {
            PieceBehaviour hitPiece = pieces[i];
            if (hitPiece == piece) {
                continue;
            }

            if (hitPiece.boxCollider.Raycast(rayA, out hit, Mathf.Infinity) ||
                hitPiece.boxCollider.Raycast(rayB, out hit, Mathf.Infinity)
            ) {
                slice.Add(i);
            }
        }
    }
    
    /// <summary>
    /// Solved means every piece's local rotation is within float.Epsilon degrees of pieces[0]'s.
    /// </summary>
    private void CheckSolved() {
        Quaternion rotation = pieces[0].transform.localRotation;

        for (int i = pieces.Length - 1; i >= 1; --i) {
            Quaternion otherRotation = pieces[i].transform.localRotation;
            
            if (Quaternion.Angle(rotation, otherRotation) > float.Epsilon) {
                return;
            }
        }

        // OnSolved listeners run before isSolved is set.
        OnSolved(this);
        isSolved = true;

        int[] allPieces = new int[pieces.Length];
        for (int i = pieces.Length - 1; i >= 0; --i) {
            allPieces[i] = i;
        }

        // All pieces are parented so the whole cube can be turned back and dissolved together.
        EnableSlice(allPieces);
        StartCoroutine(EasedRotationReset());
        StartCoroutine(TransitionShader(1.3f));
    }

    /// <summary>
    /// Clears the parent's rotation and position while restoring this transform's world pose, so
    /// nothing moves on screen. It then slerps the local rotation to identity over duration seconds
    /// and releases the pieces without a new solved check.
    /// </summary>
    private IEnumerator EasedRotationReset() {
        Quaternion initialRotation = transform.rotation;
        Vector3 initialPosition = transform.position;
        transform.parent.transform.localRotation = Quaternion.identity;
        transform.parent.transform.localPosition = new Vector3();
        transform.position = initialPosition;
        transform.rotation = initialRotation;

        Quaternion initialLocalRotation = transform.localRotation;

        float time = 0f;
        float easedTime = 0f;

        while (time < duration) {
            time += Time.deltaTime;

            easedTime = Easing.EaseInOutSine(0, 1f, time / duration);
            transform.localRotation = Quaternion.Slerp(initialLocalRotation, Quaternion.identity, easedTime);

            yield return null;
        }

        transform.localRotation = Quaternion.identity;
        DisableSlice(checkSolved: false);
    }

    /// <summary>
    /// The duration parameter hides the field of the same name. Halfway through, at 0.65 of 1.3 s,
    /// _DissolveTime is 0.4 on both materials, and the last assignment sets the end value exactly.
    /// </summary>
    private IEnumerator TransitionShader(float duration) {
        AudioController.PlayOnce("023168181", 0.8f);

        float time = 0f;
        float amount = 0f;

        while (time < duration) {
            time += Time.smoothDeltaTime;

            amount = Easing.Linear(initialDissolveTime, finalDissolveTime, Mathf.Clamp01(time / duration));
            pieceMaterial.SetFloat("_DissolveTime", amount);
            pieceMaterialLow.SetFloat("_DissolveTime", amount);

            yield return null;
        }

        pieceMaterial.SetFloat("_DissolveTime", finalDissolveTime);
        pieceMaterialLow.SetFloat("_DissolveTime", finalDissolveTime);
    }

    #endregion
}
