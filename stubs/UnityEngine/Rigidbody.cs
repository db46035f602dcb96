// Part of the stand-in for the Unity engine: a body that falls under gravity (nothing else is simulated).
namespace UnityEngine;

public class Rigidbody : Component
{
    private Vector3 velocity;

    private void FixedUpdate()
    {
        velocity.y -= 9.81f * Time.deltaTime;
        transform.position += velocity * Time.deltaTime;
    }
}
