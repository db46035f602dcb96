// Part of the stand-in for the Unity engine: 3D text; its text is held, nothing is drawn.
namespace UnityEngine;

public class TextMesh : Component
{
    public string text = "";
}
