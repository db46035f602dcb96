// Part of the stand-in for the Unity engine: hides a field from the editor (there is no editor here).
using System;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute
{
}
