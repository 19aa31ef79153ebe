/*
 * Links a collider object to its assigned ConnectionPointBody, and asserts on wake that one is
 * set.
 */
using Unity.Mathematics;
using UnityEngine;

public class ConnectionInteractionCollider : MonoBehaviour
{
    public ConnectionPointBody body;

    void Awake()
    {
        Debug.Assert(body != null, "ConnectionInteractionCollider on " + gameObject.name + " needs a ConnectionPointBody");
    }

    public ConnectionPointBody GetConnectionPoint()
    {
        return body;
    }
}
