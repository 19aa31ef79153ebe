using UnityEngine;

// One stop of a camera-pan cutscene (CameraPanCutscene): where the camera is and its Euler rotation, the speed from
// here on when not 0 (else the last stop's that has one, or the cutscene's), and how long the camera holds here.
public struct CutScenePosition
{
    public Vector3 pos;
    public Vector3 rot;
    public float speedMPerSec;
    public float holdSeconds;
}
