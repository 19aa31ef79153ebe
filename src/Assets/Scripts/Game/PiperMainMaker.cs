/*
 * Per-scene bootstrap: creates PiperMain if missing, runs its sceneAwake hook, then deletes
 * itself.
 */
using UnityEngine;

public class PiperMainMaker : MonoBehaviour
{
    private void Awake()
    {
        if (FindFirstObjectByType<PiperMain>() == null)
        {
            new GameObject("PiperMain").AddComponent<PiperMain>().init();
        }
        PiperMain.p.sceneAwake();
        Destroy(gameObject);
    }
}
