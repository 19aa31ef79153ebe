/*
 * Turns the object every late update to face the same way as the main camera, which is looked up
 * once in Awake.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    Camera _mainCamera;

    void Awake()
    {
        _mainCamera = Camera.main;
    }

    void LateUpdate()
    {
        if (_mainCamera != null) 
            transform.forward = _mainCamera.transform.forward;
    }
}
