/*
 * W toggles every Light on this object and its active children, starting with them on.
 */
using UnityEngine;

public class LightTestHelper : MonoBehaviour
{
    private bool state = true;
    
    void Start()
    {
        SetLights(state);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.W))
        {
            state = !state;
            SetLights(state);
        }
    }

    void SetLights(bool newState)
    {
        foreach (var light in GetComponentsInChildren<Light>())
        {
            light.enabled = newState;
        }
    }
}
