// Stand-in for UnityEngine.Camera: keeps its settings; the projection is computed from them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        public Camera() { lock (all) all.Add(this); }

        // The first enabled, live camera tagged "MainCamera", as in Unity.
        public static Camera main
        {
            get
            {
                lock (all)
                {
                    all.RemoveAll(c => c.destroyed);
                    foreach (var c in all)
                        if (c.enabled && c.gameObject != null && c.gameObject.Alive && c.CompareTag("MainCamera"))
                            return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        /// <summary>
        /// Worked out from the screen size alone and read-only; Unity's camera also allows for its
        /// viewport rect and lets aspect be set.
        /// </summary>
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
    }
}
