// Part of the stand-in for the Unity engine: a material holding its shader properties.
using System.Collections.Generic;

namespace UnityEngine;

public class Material : Object
{
    public Shader shader = new Shader();
    private Dictionary<string, object> properties = new Dictionary<string, object>();

    public Color color
    {
        get => GetColor("_Color");
        set => SetColor("_Color", value);
    }

    public void SetFloat(string property, float value) => properties[property] = value;
    public float GetFloat(string property) => Get<float>(property);
    public void SetColor(string property, Color value) => properties[property] = value;
    public Color GetColor(string property) => Get<Color>(property);
    public void SetTexture(string property, Texture2D value) => properties[property] = value;
    public Texture2D GetTexture(string property) => Get<Texture2D>(property);

    private T Get<T>(string property) => properties.TryGetValue(property, out var value) && value is T found ? found : default;

    internal override Object Clone()
    {
        var copy = (Material)base.Clone();
        copy.properties = new Dictionary<string, object>(properties);
        return copy;
    }
}
