using System;
using UnityEngine;

/// <summary>
/// A car's motion for the opponent: position, rotation, velocities, input axes, status flags and
/// HP. The short names keep the message small.
/// </summary>
[Serializable]
public class MultiplayMessageBodyTypeRigidboyTransform : IMultiplayMessageBodyType
{
    public Vector3 p;
    public Quaternion r;
    public Vector3 v;
    public Vector3 av;
    public Vector2 ia;
    public int st;
    public int hp;

    public MultiplayMessageBodyTypeRigidboyTransform(Transform t, Vector2 input, int status, int hp)
    {
        p = t.position;
        r = t.rotation;
        Rigidbody body = t.GetComponent<Rigidbody>();
        if (body != null)
        {
            v = body.velocity;
            av = body.angularVelocity;
        }
        ia = input;
        st = status;
        this.hp = hp;
    }
}
