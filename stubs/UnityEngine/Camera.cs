// Part of the stand-in for the Unity engine: a perspective pinhole camera (nothing is rendered).
using System;
using System.Linq;

namespace UnityEngine;

public class Camera : Behaviour
{
    public float fieldOfView = 60f;
    public float nearClipPlane = 0.3f;

    public static Camera main => GameObject.Active<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

    private float TanHalf => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
    /// <summary>
    /// The aspect always follows the whole screen; Unity's camera.aspect follows its viewport rect
    /// and can be set.
    /// </summary>
    private static float Aspect => (float)Screen.width / Screen.height;

    // z is the distance along the view.
    public Vector3 ScreenToWorldPoint(Vector3 point) => transform.position + transform.rotation * new Vector3(
        (point.x / Screen.width * 2f - 1f) * TanHalf * Aspect * point.z,
        (point.y / Screen.height * 2f - 1f) * TanHalf * point.z,
        point.z);

    public Vector3 WorldToScreenPoint(Vector3 point)
    {
        var view = Quaternion.Inverse(transform.rotation) * (point - transform.position);
        return new Vector3(
            (view.x / (view.z * TanHalf * Aspect) + 1f) * 0.5f * Screen.width,
            (view.y / (view.z * TanHalf) + 1f) * 0.5f * Screen.height,
            view.z);
    }

    public Ray ScreenPointToRay(Vector3 point)
    {
        var near = ScreenToWorldPoint(new Vector3(point.x, point.y, nearClipPlane));
        return new Ray(near, near - transform.position);
    }
}
