/*
 * One marker in a row of turn markers: white while unused, dark grey once used, red during an
 * extra turn. Use fades it to grey over turnCount × turnModifier seconds. Hitting a used marker
 * raises OnUndoBegan, and Undo fades it back to white over duration seconds. Only then does the
 * state become Unused and OnUndoEnded fire.
 */
using System;
using System.Collections;
using UnityEngine;

public class TurnBehaviour : WidgetBehaviour
{
    static readonly Color unusedColor = Color.white;
    static readonly Color usedColor = new Color(.25f, .25f, .25f);

    public float turnModifier;
    public int turnCount, index;
    public float duration;
    public TurnStates state;

    public event Action<TurnBehaviour> OnUndoBegan = delegate { }, OnUndoEnded = delegate { };

    Material Material
    {
        // Renderer.material gives this renderer its own material instance, so markers colour
        // independently.
        get { return GetComponent<Renderer>().material; }
    }

    Color StateColor
    {
        get { return state == TurnStates.Used ? usedColor : unusedColor; }
    }

    public void Enable()
    {
        // The colour is set at once from the state; with turnCount 3, indices 0, 1 and 2 are then
        // placed at -0.4, 0 and 0.4.
        Material.color = StateColor;
        // Turns sit 0.4 apart, index 0 leftmost, the row centred under the set.
        Show((index - (turnCount - 1) * .5f) * .4f);
    }

    public void Use()
    {
        // The state changes before the fade, so a hit during the fade already sees Used.
        state = TurnStates.Used;
        // Stopping a running undo fade also drops its OnUndoEnded.
        StopAllCoroutines();
        StartCoroutine(Fade(usedColor, turnCount * turnModifier, false));
    }

    public void Undo()
    {
        StopAllCoroutines();
        StartCoroutine(Fade(unusedColor, duration, true));
    }

    public void ExtraTurnStarted()
    {
        StopAllCoroutines();
        // Also stops any fade, so an interrupted undo never raises OnUndoEnded.
        Material.color = Color.red;
    }

    public void ExtraTurnEnded()
    {
        // Restores the colour for the current state.
        Material.color = StateColor;
    }

    protected override void OnHit()
    {
        if (state == TurnStates.Used)
        {
            OnUndoBegan(this);
        }
    }

    IEnumerator Fade(Color to, float time, bool undo)
    {
        var material = Material;
        var from = material.color;
        // A zero time skips the loop and snaps straight to the target colour.
        for (var t = 0f; t < time; t += Time.deltaTime)
        {
            material.color = Color.Lerp(from, to, Easing.EaseInOutSine(0f, 1f, t / time));
            yield return null;
        }
        material.color = to;

        if (undo)
        {
            // Until this point the state is still Used, so hitting the marker during the undo fade
            // raises OnUndoBegan again.
            state = TurnStates.Unused;
            OnUndoEnded(this);
        }
    }
}
