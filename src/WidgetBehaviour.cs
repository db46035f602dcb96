using UnityEngine;

/// <summary>
/// A level widget in the row under the cube: placed in level-local space, it reports a touch
/// that begins on its own collider.
/// </summary>
public abstract class WidgetBehaviour : MonoBehaviour
{
    protected void Show(float x)
    {
        transform.localPosition = new Vector3(x, -2.8f, -1f);
        transform.localScale = Vector3.one * .3f;
        TouchController.Instance.OnBegan += TouchBegan;
    }

    public void Disable()
    {
        TouchController.Instance.OnBegan -= TouchBegan;
    }

    void TouchBegan(EmulatedTouch touch)
    {
        RaycastHit hit;
        if (GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(touch.position), out hit, Mathf.Infinity))
        {
            OnHit();
        }
    }

    protected abstract void OnHit();
}
