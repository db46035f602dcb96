/*
 * A widget that raises OnHintBegan when hit; Enable shows it at offset -1.1.
 */
using System;

public class HintBehaviour : WidgetBehaviour
{
    public event Action<HintBehaviour> OnHintBegan = delegate { };

    public void Enable()
    {
        Show(-1.1f);
    }

    protected override void OnHit()
    {
        OnHintBegan(this);
    }
}
