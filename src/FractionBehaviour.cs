/*
 * A widget showing the turns used over the turn count as text, such as 2/3, that raises
 * OnFractionBegan when hit.
 */
using System;
using UnityEngine;

public class FractionBehaviour : WidgetBehaviour
{
    public event Action<FractionBehaviour> OnFractionBegan = delegate { };

    public void Enable(int turnCount)
    {
        Show(1.1f);
        UpdateFraction(turnCount, 0);
    }

    public void UpdateFraction(int turnCount, int used)
    {
        GetComponent<TextMesh>().text = used + "/" + turnCount;
    }

    protected override void OnHit()
    {
        OnFractionBegan(this);
    }
}
