/*
 * Runs one puzzle level: Init prepares the pieces, scrambles them (or replays a stored scramble)
 * and spawns the slice, turn, hint and fraction GUI. Enable and Disable attach and detach the
 * level from the SliceBehaviour and GUI events, and the level holds no input subscriptions between
 * them. Each completed player rotation is pushed onto rotationHistory and consumes one
 * TurnBehaviour. Undo, fraction and hint taps pick a history depth in touchedTurnIndex and unwind
 * to it one turn at a time through UndoTurn and OnUndoEnded. Hints then replay inverted scramble
 * steps, and light, vignette and aberration coroutines track how many turns are used.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

using JetBrains.Annotations;

using UnityEngine;



public class LevelBehaviour : MonoBehaviour
{
	/// <summary>
	/// Sorted by name in Init so the indices stored in a RotationState slice map to the same pieces
	/// each time.
	/// </summary>
	private PieceBehaviour[] pieces = new PieceBehaviour[0];

	public bool showHelp = false;
	public bool isRandom = true;
	public bool showString = true;
	public bool showReset = false;
	private bool quickHints;
	/// <summary>
	/// Seconds of undo animation per available turn; with turnCount 5 an undo takes 0.5s.
	/// </summary>
	private float turnModifier = .1f;

	public GameObject scenePrefab;
	public int turnCount = 0;
	public Transform rotationTransform;
	public Material pieceMaterial;
	public Material pieceMaterialLow;

	public Vector3 axisStepAngles = new Vector3(90f, 90f, 90f);
	/// <summary>
	/// The scramble applied to the pieces; hints replay it backwards, inverting each step.
	/// </summary>
	public RotationState[] initialRotationState = new RotationState[0];

	[HideInInspector]
	[CanBeNull]
	protected internal GameObject sceneObject;

	/// <summary>
	/// Post-effect levels: "base" is what DecreaseVignetteAndScale eases back to, "original" the
	/// resting value, "max" the extra-turn peak.
	/// </summary>
	public float roomBrightness = 1f;
	private float baseVignetting = 1f;
	private float originalVignetting = 1f;
	private float maxVignetting = 2.5f;
	private float baseAberration = 3f;
	private float originalAberration = 3f;
	private float maxAberration = 150f;
	/// <summary>
	/// Light intensity range; the light moves from minimumIntensity at zero turns used to
	/// maximumIntensity when all turns are used.
	/// </summary>
	private float maximumIntensity = 0.65f;
	private float minimumIntensity = 0.55f;

	/// <summary>
	/// _DissolveTime shader values: final for a solved level, initial for one still to be solved.
	/// </summary>
	private float finalDissolveTime = 1;
	private float initialDissolveTime = -.15f;

	/// <summary>
	/// Player and hint rotations in order; its Count is the number of TurnBehaviours marked used.
	/// </summary>
	Stack<RotationState> rotationHistory;
	SetBehaviour setBehaviour;
	SliceBehaviour sliceBehaviour;
	ScreenBehaviour screenBehaviour;
	HintBehaviour hintBehaviour;
	FractionBehaviour fractionBehaviour;
	TurnBehaviour[] turnBehaviours;
	PostEffects postEffects;
	new Light light;
	LineRenderer lineRenderer;
	Vector3 rotationPostion;
	/// <summary>
	/// useHint and isUndoing gate the hint, fraction and undo handlers so only one unwind or hint
	/// sequence runs at once.
	/// </summary>
	bool useHint = false;
	bool isUndoing = false;
	/// <summary>
	/// Times the hint was requested this attempt; also the number of scramble steps a hint sequence
	/// replays.
	/// </summary>
	int hintHitCount = 0;
	/// <summary>
	/// Scramble steps replayed in the current hint sequence.
	/// </summary>
	int hintCounter = 0;
	int undoCounter = 0;
	/// <summary>
	/// History depth an undo unwinds down to; 0 clears all turns.
	/// </summary>
	int touchedTurnIndex = 0;
    float levelStartTime = 0f;
	float levelHintTime = 0f;
	float levelTurnTime = 0f;

	[UsedImplicitly]
	[NotNull]
	public event LevelBehaviourEventHandler OnLevelSolved = delegate {};
	private GameObject placeholder;
	/// <summary>
	/// False in the other game mode, where turn, hint and fraction GUI are not wired and history is
	/// not recorded.
	/// </summary>
	private bool isStandardMode;

	/// <summary>
	/// Net count of rotations minus undos, reported to analytics in the non-standard mode.
	/// </summary>
	private int analyticsTurnCount = 0;

	protected internal bool IsSolved {
		get;
		private set;
	}

	protected internal bool UsedHints {
		get {
			return hintHitCount > 0;
		}
	}

	public delegate void LevelBehaviourEventHandler([NotNull] LevelBehaviour levelController);

	/// <summary>
	/// Must run before Enable: it resolves every component reference the handlers and coroutines
	/// use.
	/// </summary>
	public void Init()
	{
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;

		// Solved state comes from saved progress, so a solved level opens fully dissolved, with
		// its scenery shown and no scramble.
		IsSolved = Levels.IsSolved(name);
		rotationHistory = new Stack<RotationState>();
		rotationPostion = rotationTransform.position;
		screenBehaviour = GameObject.Find("_Screens").GetComponent<ScreenBehaviour>();
		
		pieceMaterial.shader.maximumLOD = 200;
		
		if (IsSolved) {
			pieceMaterial.SetFloat("_DissolveTime", finalDissolveTime);
			pieceMaterialLow.SetFloat("_DissolveTime", finalDissolveTime);
		} else {
			pieceMaterial.SetFloat("_DissolveTime", initialDissolveTime);
			pieceMaterialLow.SetFloat("_DissolveTime", initialDissolveTime);
		}
		
		if (IsSolved) {
			ShowScenery();
		}

		// GetComponentsInChildren order is not used; sorting gives stable indices for slices.
		pieces = GetComponentsInChildren<PieceBehaviour>()
			.OrderBy(p => p.name)
			.ToArray();
		
		setBehaviour = GetComponentInChildren<SetBehaviour>();
		setBehaviour.bounds = Utils.GetBounds(setBehaviour.transform);
		setBehaviour.rotationCenter = rotationPostion;

		var guiObject = Instantiate(Utils.LoadResource<UnityEngine.Object>("Prefabs/GUI/Slice")) as GameObject;
		guiObject.transform.parent = setBehaviour.transform;
		guiObject.transform.position = rotationPostion;
		guiObject.transform.localScale = Vector3.one;
		guiObject.transform.localRotation = Quaternion.identity;

		sliceBehaviour = GetComponentInChildren<SliceBehaviour>();
		sliceBehaviour.axisStepAngles = axisStepAngles;
		sliceBehaviour.pieceMaterial = pieceMaterial;
		sliceBehaviour.pieceMaterialLow = pieceMaterialLow;
		sliceBehaviour.pieces = pieces;
	
		// Random levels build a new scramble; otherwise the stored states are applied instantly
		// (duration 0) in order.
		if (!IsSolved) {
			if (isRandom) {
				initialRotationState = BuildInitialRotationState();
			} else {
				foreach (var state in initialRotationState) {
					sliceBehaviour.ApplyRotationState(state, 0, Easing.Linear, false);
				}
			}
		}

		postEffects = Camera.main.GetComponent<PostEffects>();
		light = Camera.main.GetComponentInChildren<Light>();
		light.enabled = true;
		lineRenderer = gameObject.AddComponent<LineRenderer>();
		lineRenderer.enabled = showString;
		lineRenderer.SetWidth(.01f, .01f);
		lineRenderer.SetPosition(0, rotationPostion);
		lineRenderer.SetPosition(1, rotationPostion + Vector3.up);
		lineRenderer.castShadows = false;
		lineRenderer.receiveShadows = false;
		lineRenderer.useLightProbes = true;
		lineRenderer.material = Utils.LoadResource<Material>("Materials/Scene/Rope");

		// Ensures at least one turn slot per scramble step, so an unwind of the scramble fits in
		// the available turns.
		if (turnCount < initialRotationState.Length) {
			turnCount = initialRotationState.Length;
		}

		// One Turn GUI per allowed turn; turnBehaviours is collected afterwards and indexed in
		// Enable.
		for (var i = turnCount - 1; i >= 0; i--) {
			guiObject = Instantiate(Utils.LoadResource<UnityEngine.Object>("Prefabs/GUI/Turn")) as GameObject;
			guiObject.transform.parent = transform;
		}
		turnBehaviours = GetComponentsInChildren<TurnBehaviour>();

		guiObject = Instantiate(Utils.LoadResource<UnityEngine.Object>("Prefabs/GUI/Hint")) as GameObject;
		guiObject.transform.parent = transform;
		hintBehaviour = GetComponentInChildren<HintBehaviour>();
		
		guiObject = Instantiate(Utils.LoadResource<UnityEngine.Object>("Prefabs/GUI/TurnFraction")) as GameObject;
		guiObject.transform.parent = transform;
		fractionBehaviour = GetComponentInChildren<FractionBehaviour>();
	}

	/// <summary>
	/// Resets the per-attempt counters and timers, fades in the scene and subscribes to the GUI and
	/// slice events.
	/// </summary>
	public void Enable()
	{
		isStandardMode = Utils.GetGameMode() == GameModes.Standard;
		enabled = true;

		useHint = false;
		isUndoing = false;
		hintHitCount = 0;
		hintCounter = 0;
		analyticsTurnCount = 0;

		levelStartTime = Time.time;
		levelTurnTime = 0;
		levelHintTime = 0;
		StartCoroutine("FadeOutLine", 2);
		// Clamping first means the FadeInLight below, which targets zero turns (minimumIntensity),
		// starts at or below its target and eases up to it.
		if (light.intensity > minimumIntensity) {
			light.intensity = minimumIntensity;
		}
		StartCoroutine("FadeInLight", new [] { 2f, 0f });
		setBehaviour.Enable();
		setBehaviour.undoDuration = turnCount * turnModifier;
		setBehaviour.allTurnsUsed = false;

		// The subscription conditions here (standard mode, turnCount above 2 for hints, above 1
		// for the fraction) are repeated in Disable so every handler added is removed.
		if (isStandardMode) {
			for (var i = turnBehaviours.Length - 1; i >= 0; i--) {
				var turnBehaviour = turnBehaviours[i];
				turnBehaviour.turnModifier = turnModifier;
				turnBehaviour.OnUndoBegan += OnUndoBegan;
				turnBehaviour.OnUndoEnded += OnUndoEnded;
				turnBehaviour.turnCount = turnCount;
				// Index i is the history depth an undo started on this turn unwinds to.
				turnBehaviour.index = i;
				turnBehaviour.Enable();
			}

			if (turnCount > 2) {
				hintBehaviour.OnHintBegan += OnHintBegan;
				hintBehaviour.Enable();
			}

			if (turnCount > 1) {
				fractionBehaviour.OnFractionBegan += OnFractionBegan;
				fractionBehaviour.Enable(turnCount);
			}
		}

		sliceBehaviour.allTurnsUsed = false;
		sliceBehaviour.OnRotationStateApplied += OnSliceRotationApplied;
		sliceBehaviour.OnRotationProcessBuilt += OnSliceRotationProcessBuilt;
		sliceBehaviour.OnRotationStateUnupdated += OnSliceRotationStateUnupdated;
		sliceBehaviour.OnRotationStateUpdated += OnSliceRotationStateUpdated;
		sliceBehaviour.OnSolved += OnSolved;
		
		if (showReset) {
			screenBehaviour.reset.SetActive(true);
		}
	}

	/// <summary>
	/// Stops every coroutine first, then starts only the exit animations: post effects back to
	/// original, rope extended and light dimmed to minimum over 5s.
	/// </summary>
	public void Disable()
	{
		enabled = false;
		StopAllCoroutines();
		screenBehaviour.reset.SetActive(false);

		if (postEffects.aberration != originalAberration) {
			baseAberration = originalAberration;
			baseVignetting = originalVignetting;
			StartCoroutine("DecreaseVignetteAndScale", .5f);
		}
		StartCoroutine("FadeInLine", 2);

		if (isStandardMode) {
			for (var i = turnBehaviours.Length - 1; i >= 0; i--) {
				var turnBehaviour = turnBehaviours[i];
				turnBehaviour.OnUndoBegan -= OnUndoBegan;
				turnBehaviour.OnUndoEnded -= OnUndoEnded;
				turnBehaviour.Disable();
			}

			if (turnCount > 2) {
				hintBehaviour.OnHintBegan -= OnHintBegan;
				hintBehaviour.Disable();
			}

			if (turnCount > 1) {
				fractionBehaviour.OnFractionBegan -= OnFractionBegan;
				fractionBehaviour.Disable();
			}
		}

		sliceBehaviour.OnRotationStateApplied -= OnSliceRotationApplied;
		sliceBehaviour.OnRotationProcessBuilt -= OnSliceRotationProcessBuilt;
		sliceBehaviour.OnRotationStateUnupdated -= OnSliceRotationStateUnupdated;
		sliceBehaviour.OnRotationStateUpdated -= OnSliceRotationStateUpdated;
		sliceBehaviour.OnSolved -= OnSolved;
		
		setBehaviour.Disable();
		StartCoroutine("FadeOutLight", new [] { 5f, rotationHistory.Count, 0f });
	}

	/// <summary>
	/// Editor-only gizmo; it reads the rotation transform directly because Init may not have run.
	/// </summary>
	public void OnDrawGizmosSelected()
	{
		rotationPostion = rotationTransform.position;
		Gizmos.color = Color.white;
		Gizmos.DrawLine(rotationPostion, rotationPostion + (Vector3.up));
	}

	/// <summary>
	/// Gives the hit normal and drag direction passed to GetSlice for a rotation around the axis;
	/// both vectors of each pair are perpendicular to that axis.
	/// </summary>
	private Tuple<Vector3, Vector3> GetHitNormalAndMoveDirection(Axes axis)
	{
		switch (axis)
		{
		case Axes.X:
			return Tuple.Create(Vector3.forward, Vector3.up);
		case Axes.Y:
			return Tuple.Create(Vector3.right, Vector3.forward);
		case Axes.Z:
			return Tuple.Create(Vector3.up, Vector3.right);
		default:
			return Tuple.Create(Vector3.zero, Vector3.zero);
		}
	}
	
	/// <summary>
	/// Returns with nothing shown when no prefab is set; otherwise the scene object is found by the
	/// prefab's name and the instance is parented to it with an identity local transform.
	/// </summary>
	public void ShowScenery()
	{
		if (scenePrefab == null) {
			return;
		}
		
		placeholder = GameObject.Find(scenePrefab.name);
		
		sceneObject = (GameObject)Instantiate(scenePrefab);
		sceneObject.transform.parent = placeholder.transform;
		sceneObject.transform.localPosition = Vector3.zero;
		sceneObject.transform.localRotation = Quaternion.identity;
		sceneObject.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Builds one scramble step: a random multiple of the axis step angle applied to the slice
	/// containing touchedPiece, starting from identity.
	/// </summary>
	public RotationState GetNextInitialRotation(Axes axis, PieceBehaviour touchedPiece)
	{
		var axisValue = (int)axis;
		var stepAngle = axisStepAngles[axisValue];
		var angleToRotate = stepAngle;
		// Random.Range with ints excludes its upper bound: step 90 gives floor(360/90)-1 = 3, so 1
		// or 2 steps (90 or 180 degrees); step 120 gives Range(1,2), always 120. A 180 step is
		// used as is.
		if (stepAngle != 180f) {
			angleToRotate = UnityEngine.Random.Range(1, Mathf.FloorToInt(360f / stepAngle) - 1) * stepAngle;
		}

		var hitNormalMoveDirection = GetHitNormalAndMoveDirection(axis);

		var hitNormal = hitNormalMoveDirection.Item1;
		var moveDirection = hitNormalMoveDirection.Item2;

		var slice = sliceBehaviour.GetSlice(moveDirection, hitNormal, touchedPiece);
		var initialRotation = Vector3.zero;
		initialRotation[axisValue] = angleToRotate;

		var targetRotation = Quaternion.Euler(initialRotation);
		return new RotationState(slice, Quaternion.identity, targetRotation, axis);
	}
	
	/// <summary>
	/// Above three turns, one scramble in five is one step shorter than turnCount.
	/// </summary>
	public RotationState[] BuildInitialRotationState()
	{
		var totalRotations = turnCount;
		if (turnCount > 3) {
			totalRotations -= UnityEngine.Random.value < 0.2f ? 1 : 0;
		}

		var rotationsArray = new RotationState[totalRotations];

		var validAxes = Utils.GetValidAxes(axisStepAngles);
		// Axes are drawn without replacement; once all have been used the pool is refilled without
		// the previous step's axis, so no two consecutive steps share an axis.
		for (var i = 0; i < totalRotations; i++) {
			if (validAxes.Count == 0) {
				validAxes = Utils.GetValidAxes(axisStepAngles);
				if (i > 0) {
					var lastStateRandomization = rotationsArray[i - 1];
					validAxes.Remove(lastStateRandomization.axis);
				}
			}

			var axis = Utils.GetRandom(validAxes.ToArray());
			validAxes.Remove(axis);

			PieceBehaviour[] availablePieces;
			// After the first step the touched piece comes from the previous step's slice, so
			// consecutive steps overlap.
			if (i > 0) {
				var lastStateRandomization = rotationsArray[i - 1];
				var validPieceIndexes = lastStateRandomization.slice;
				availablePieces = new PieceBehaviour[validPieceIndexes.Length];
				for (var j = 0; j < validPieceIndexes.Length; j++) {
					var index = validPieceIndexes[j];
					availablePieces[j] = pieces[index];
				}
			} else {
				availablePieces = pieces;
			}

			var touchedPiece = Utils.GetRandom(availablePieces);
			var state = GetNextInitialRotation(axis, touchedPiece);

			rotationsArray[i] = state;
			// Applied instantly so the next step's GetSlice sees the scrambled layout.
			sliceBehaviour.ApplyRotationState(state, 0, Easing.Linear, false);
		}

		return rotationsArray;
	}

	/// <summary>
	/// Runs once per finished hint rotation: it replays inverted scramble steps from the last one
	/// backwards until hintCounter reaches hintHitCount.
	/// </summary>
	public void UseHint()
	{
		// After a replayed step has landed on history, one more turn slot is marked used to match
		// it.
		if (hintCounter > 0 && hintCounter >= rotationHistory.Count) {
			var nextTurn = new List<TurnBehaviour>(turnBehaviours).Find(t => t.state == TurnStates.Unused);
			nextTurn.Use();
			fractionBehaviour.UpdateFraction(turnCount, rotationHistory.Count());
		}
		
		// With quickHints the whole scramble length is allowed in one sequence.
		hintHitCount = quickHints ? turnCount : hintHitCount;

		// The cap at Length - 1 leaves the final step to the player. Example: with 5 steps and a
		// second request, hintHitCount is 2, so two steps replay before slicing is re-enabled.
		if (hintCounter >= hintHitCount || hintCounter >= initialRotationState.Length - 1) {
			hintCounter = 0;
			sliceBehaviour.Enable();
			useHint = false;
			return;
		}

		hintCounter++;

		// hintCounter 1 picks the last scramble step, 2 the one before it.
		var state = new RotationState(initialRotationState[initialRotationState.Length - hintCounter]);
		state.targetRotation = Quaternion.Inverse(state.targetRotation);
		state.initialRotation = Quaternion.identity;

		var hintDuration = quickHints ? .25f : 1f;

		sliceBehaviour.ApplyRotationState(state, hintDuration, Easing.EaseInOutSine, true);
		setBehaviour.UndoRotation(hintDuration * .5f);

		// Pushed like a player turn so undo and the turn GUI treat it the same way.
		rotationHistory.Push(state);
	}

	/// <summary>
	/// Starts a hint: existing turns are first all undone (touchedTurnIndex 0), and the replay
	/// follows from OnSliceRotationApplied once history is empty.
	/// </summary>
	public void OnHintBegan(HintBehaviour hint)
	{
		if (useHint || isUndoing) return;

		useHint = true;
		sliceBehaviour.Disable();
		hintCounter = 0;
		hintHitCount++;
		levelHintTime = Time.time;

		if (rotationHistory.Count() > 0) {
			touchedTurnIndex = 0;
			UndoTurn();
		} else {
			UseHint();
		}
	}

	/// <summary>
	/// Undoes exactly one turn, the most recent, by setting the target depth one below the current
	/// Count.
	/// </summary>
	public void OnFractionBegan(FractionBehaviour fraction)
	{
		if (useHint || isUndoing || rotationHistory.Count() == 0) return;
		
		touchedTurnIndex = rotationHistory.Count() - 1;
		UndoTurn();
	}

	/// <summary>
	/// Unwinds history down to the tapped turn's index; with 3 turns and index 1, two turns are
	/// undone.
	/// </summary>
	public void OnUndoBegan(TurnBehaviour turn)
	{
		if (useHint || isUndoing || rotationHistory.Count() == 0) return;

		touchedTurnIndex = turn.index;
		UndoTurn();
	}

	/// <summary>
	/// Called by a TurnBehaviour when its undo animation ends; it pops the undone state and chains
	/// the next undo while history is deeper than touchedTurnIndex.
	/// </summary>
	public void OnUndoEnded(TurnBehaviour turn)
	{
		if (rotationHistory.Count > 0) {
			undoCounter++;
			rotationHistory.Pop();
			fractionBehaviour.UpdateFraction(turnCount, rotationHistory.Count());
			levelTurnTime = Time.time;

			if (rotationHistory.Count() > touchedTurnIndex) {
				// Cleared before UndoTurn, which returns early while isUndoing is set.
				isUndoing = false;
				UndoTurn();
			} else {
				if (!useHint) {
					sliceBehaviour.Enable();
				}
				isUndoing = false;
			}
		}
	}

	/// <summary>
	/// Precondition: rotationHistory is not empty, since it peeks the top state and indexes
	/// turnBehaviours by Count - 1; the pop happens later in OnUndoEnded.
	/// </summary>
	public void UndoTurn()
	{
		if (isUndoing) {
			return;
		}
		sliceBehaviour.Disable();
		isUndoing = true;
		analyticsTurnCount--;

		// Hint unwinds run at 0.25s per turn; normal undos use turnCount * turnModifier.
		float duration = useHint ? .25f : turnCount * turnModifier;
		float rotationUndoDuration = useHint ? .75f : 0;

		baseAberration = originalAberration;
		baseVignetting = originalVignetting; 

		// Undoing with every turn used also ends the extra-turn state and fades the post effects
		// back to original.
		if (rotationHistory.Count == turnBehaviours.Length) {
			baseAberration = originalAberration;
			baseVignetting = originalVignetting;

			StopCoroutine("IncreaseVignetteAndScale");
			StartCoroutine("DecreaseVignetteAndScale", duration);
			turnBehaviours[turnBehaviours.Length - 1].ExtraTurnEnded();
		}
		turnBehaviours[rotationHistory.Count() - 1].duration = duration;
		turnBehaviours[rotationHistory.Count() - 1].Undo();

		// A copy of the top state with its target inverted animates the slice back to where that
		// turn began.
		var state = new RotationState(rotationHistory.Peek());
		state.targetRotation = Quaternion.Inverse(state.targetRotation);
		sliceBehaviour.ApplyRotationState(state, duration, Easing.EaseInOutSine, true);
		sliceBehaviour.allTurnsUsed = false;
		setBehaviour.allTurnsUsed = false;
		setBehaviour.UndoRotation(rotationUndoDuration);

		StopCoroutine("FadeInLight");
		// Dims the light to the level for the history left after this undo.
		StartCoroutine("FadeOutLight", new [] { duration, rotationHistory.Count - 1, 1f });
	}

	/// <summary>
	/// Drives the hint sequence; it only calls UseHint once history is empty at the start, or once
	/// the last replayed step is on history.
	/// </summary>
	public void OnSliceRotationApplied(SliceBehaviour sliceBehaviour)
	{
		if (!isStandardMode) {
			return;
		}

		if (!useHint) return;

		if (hintCounter == 0 && rotationHistory.Count > 0) {
			return;
		}

		if (hintCounter < rotationHistory.Count) {
			return;
		}
			
		UseHint();
	}

	/// <summary>
	/// Fires when the player begins a rotation. With all turns used it starts the extra-turn
	/// effects (vignette, aberration, shrinking touch scale); otherwise it brightens the light
	/// toward Count + 1 turns.
	/// </summary>
	public void OnSliceRotationProcessBuilt(SliceBehaviour sliceBehaviour)
	{
		if (!isStandardMode) {
			return;
		}

		if (rotationHistory.Count >= turnBehaviours.Length) {
			StopCoroutine("DecreaseVignetteAndScale");
			StartCoroutine("IncreaseVignetteAndScale", .5f);
			setBehaviour.allTurnsUsed = true;
			sliceBehaviour.allTurnsUsed = true;

			turnBehaviours[turnBehaviours.Length - 1].ExtraTurnStarted();
		} else {
			sliceBehaviour.touchScale = sliceBehaviour.maximumTouchScale;

			StopCoroutine("FadeOutLight");
			StartCoroutine("FadeInLight", new [] { 1f, rotationHistory.Count + 1 });
		}
	}

	/// <summary>
	/// With turns left the light fades back to the current history level; with all turns used the
	/// extra-turn effects fall to 20% of their maxima.
	/// </summary>
	public void OnSliceRotationStateUnupdated(SliceBehaviour sliceBehaviour)
	{
		if (!isStandardMode) {
			return;
		}

		if (rotationHistory.Count < turnBehaviours.Length) {
			StopCoroutine("FadeInLight");
			StartCoroutine("FadeOutLight", new [] { .25f, rotationHistory.Count, 1f });
		} else {
			baseVignetting = maxVignetting * .2f;
			baseAberration = maxAberration * .2f;

			StopCoroutine("IncreaseVignetteAndScale");
			StartCoroutine("DecreaseVignetteAndScale", .5f);
			turnBehaviours[turnBehaviours.Length - 1].ExtraTurnEnded();
		}
	}

	/// <summary>
	/// Records a finished player rotation, or rejects it when all turns are used.
	/// </summary>
	public void OnSliceRotationStateUpdated(SliceBehaviour sliceBehaviour)
	{
		var state = sliceBehaviour.rotationState;

		// Counted before the mode check so the non-standard mode still reports rotations.
		analyticsTurnCount++;

		if (!isStandardMode) {
			return;
		}

		// An extra turn is not kept: the target is reset to the start rotation and animated back
		// with elastic easing over 1s; vignette eases to 0.5 and aberration to 30 (20% of max).
		if (rotationHistory.Count == turnBehaviours.Length) {
			baseVignetting = maxVignetting * .2f;
			baseAberration = maxAberration * .2f;

			StopCoroutine("IncreaseVignetteAndScale");
			StartCoroutine("DecreaseVignetteAndScale", 1);
			turnBehaviours[turnBehaviours.Length - 1].ExtraTurnEnded();
			state.targetRotation = state.initialRotation;
			sliceBehaviour.ApplyRotationState(state, 1, Easing.EaseOutElastic, false);
		} else {
			rotationHistory.Push(state);
			var nextTurn = new List<TurnBehaviour>(turnBehaviours).Find(t => t.state == TurnStates.Unused);
			nextTurn.Use();
			fractionBehaviour.UpdateFraction(turnCount, rotationHistory.Count());
		}
	}

	/// <summary>
	/// Setting useHint and isUndoing makes the hint, fraction and undo handlers return early, so
	/// the solved level takes no more of that input.
	/// </summary>
	private void OnSolved(SliceBehaviour sliceBehaviour)
	{
		IsSolved = true;
		useHint = true;
		isUndoing = true;

		Levels.MarkSolved(name);
		LevelSequencer.UpdateScore(turnCount, undoCounter, hintHitCount);

		var timeSpentOnLevel = Time.time - levelStartTime;

		// Spaces become underscores in event names, so "Level 3" is reported as "Level_3".
		var finalLevelName = name.Replace(' ', '_');

		GA.SettingsGA.SetCustomArea(finalLevelName);
		if (isStandardMode) {
			GA.API.Design.NewEvent("Level:Hints:" + finalLevelName, hintHitCount);
			GA.API.Design.NewEvent("Level:Undos:" + finalLevelName, undoCounter);

			// Times are measured from levelStartTime; 0 is reported when no hint or undo happened.
			GA.API.Design.NewEvent("Level:HintTime:" + finalLevelName, levelHintTime > 0 ? levelHintTime - levelStartTime : 0);
			GA.API.Design.NewEvent("Level:UndoTime:" + finalLevelName, levelTurnTime > 0 ? levelTurnTime - levelStartTime : 0);
			
			GA.API.Design.NewEvent("Level:Rotations:" + finalLevelName, rotationHistory.Count);
			GA.API.Design.NewEvent("Level:Time:" + finalLevelName, timeSpentOnLevel);
			GA.API.Design.NewEvent("Level:Completed:" + finalLevelName);
		} else {
			GA.API.Design.NewEvent("Level:Zen:Rotations:" + finalLevelName, analyticsTurnCount);
			GA.API.Design.NewEvent("Level:Zen:Time:" + finalLevelName, timeSpentOnLevel);
			GA.API.Design.NewEvent("Level:Zen:Completed:" + finalLevelName);
		}

		ShowScenery();
		OnLevelSolved(this);
    }

    public void EndGame()
    {
		lineRenderer.enabled = false;
	    setBehaviour.EndGame();
    }
	
	/// <summary>
	/// Retracts the rope: point 0 eases from the rotation position up to point 1, one unit above,
	/// leaving a zero-length line.
	/// </summary>
	private IEnumerator FadeOutLine(float duration)
	{
		float timeSpent = 0f;
		while (timeSpent < duration) {
			timeSpent += Time.deltaTime;
			var easing = Easing.EaseInOutQuad(0, 1, Mathf.Clamp01(timeSpent / duration));
			lineRenderer.SetPosition(0, new Vector3(rotationPostion.x, rotationPostion.y + easing, rotationPostion.z));

			yield return null;
		}
		// Sets the exact end point, since the loop can stop on a frame with an eased value just
		// short of 1.
		lineRenderer.SetPosition(0, new Vector3(rotationPostion.x, rotationPostion.y + 1, rotationPostion.z));
	}

	/// <summary>
	/// The reverse of FadeOutLine: point 0 eases back down to the rotation position, extending the
	/// rope.
	/// </summary>
	private IEnumerator FadeInLine(float duration)
	{
		float timeSpent = 0f;
		while (timeSpent < duration) {
			timeSpent += Time.deltaTime;
			var easing = 1 - Easing.EaseInOutQuad(0, 1, Mathf.Clamp01(timeSpent / duration));
			lineRenderer.SetPosition(0, new Vector3(rotationPostion.x, rotationPostion.y + easing, rotationPostion.z));

			yield return null;
		}
		lineRenderer.SetPosition(0, new Vector3(rotationPostion.x, rotationPostion.y, rotationPostion.z));
	}

	/// <summary>
	/// parameters are duration, turns made and a flag; flag 0 dims to minimumIntensity, otherwise
	/// to the level for turnsMade.
	/// </summary>
	private IEnumerator FadeOutLight(float[] parameters)
	{
		var duration = parameters[0];
		var turnsMade = parameters[1];
		var enabled = parameters[2];

		var timeSpent = 0f;
		var startingIntensity = light.intensity;
		// Linear in turns used: with turnCount 4 and 2 turns made, 0.1 * 0.5 + 0.55 = 0.6.
		var intensity = (maximumIntensity - minimumIntensity) * (turnsMade / turnCount) + minimumIntensity;
		var decrease = (enabled == 0 ? startingIntensity - minimumIntensity : startingIntensity - intensity);  

		// Skips the fade when the drop would take the intensity below zero.
		if (startingIntensity < decrease) {
			yield break;
		}

		while (timeSpent < duration) {
			timeSpent += Time.deltaTime;

			light.intensity = startingIntensity - Easing.EaseOutSine(0, decrease, Mathf.Clamp01(timeSpent / duration));

			yield return null;
		}
		// Snaps to the target at the end, never leaving it below minimumIntensity.
		if (enabled == 0 || light.intensity < minimumIntensity) {
			light.intensity = minimumIntensity;
		} else {
			light.intensity = intensity;
		}
	}

	/// <summary>
	/// parameters are duration and turns made; the light only brightens, so a target below the
	/// current intensity leaves it unchanged.
	/// </summary>
	private IEnumerator FadeInLight(float[] parameters)
	{
		var duration = parameters[0];
		var turnsMade = parameters[1];

		var timeSpent = 0f;
		var startingIntensity = light.intensity;
		var intensity = (maximumIntensity - minimumIntensity) * (turnsMade / turnCount) + minimumIntensity;
		var increase = intensity - startingIntensity;

		light.enabled = true;

		if (startingIntensity > intensity) {
			yield break;
		}

		while (timeSpent < duration) {
			timeSpent += Time.deltaTime;

			light.intensity = startingIntensity + Easing.EaseInSine(0, increase, Mathf.Clamp01(timeSpent / duration));

			yield return null;
		}
		light.intensity = intensity;
	}

	/// <summary>
	/// Eases touch scale from minimum up to maximum and the post effects to the current base
	/// values, which callers set beforehand.
	/// </summary>
	private IEnumerator DecreaseVignetteAndScale(float duration)
	{
		var timeSpent = 0f;
		var percentage = 0f;
		var initialAberration = postEffects.aberration;
		var initialVignetting = postEffects.vignetting;
		while (timeSpent < duration) {
			timeSpent += Time.deltaTime;
			percentage = Mathf.Clamp01(timeSpent / duration);

			sliceBehaviour.touchScale = Easing.EaseOutSine(sliceBehaviour.minimumTouchScale, sliceBehaviour.maximumTouchScale, percentage);
			postEffects.aberration = Easing.EaseInOutSine(initialAberration, baseAberration, percentage);
			postEffects.vignetting = Easing.EaseInOutSine(initialVignetting, baseVignetting, percentage);

			yield return null;
		}
		sliceBehaviour.touchScale = sliceBehaviour.maximumTouchScale;
		postEffects.aberration = baseAberration;
		postEffects.vignetting = baseVignetting;
	}

	/// <summary>
	/// Eases touch scale down to its minimum and the post effects up to their maxima, marking an
	/// extra turn.
	/// </summary>
	private IEnumerator IncreaseVignetteAndScale(float duration)
	{
		AudioController.PlayOnce("000778474", 1f);

		var timeSpent = 0f;
		var percentage = 0f;
		var initialAberration = postEffects.aberration;
		var initialVignetting = postEffects.vignetting;
		while (timeSpent < duration) {
			timeSpent += Time.deltaTime;
			percentage = Mathf.Clamp01(timeSpent / duration);

			sliceBehaviour.touchScale = Easing.EaseOutSine(sliceBehaviour.maximumTouchScale, sliceBehaviour.minimumTouchScale, percentage);
			postEffects.aberration = Easing.EaseInOutSine(initialAberration, maxAberration, percentage);
			postEffects.vignetting = Easing.EaseInOutSine(initialVignetting, maxVignetting, percentage);

			yield return null;
		}
		postEffects.aberration = maxAberration;
		postEffects.vignetting = maxVignetting;
	}
}
