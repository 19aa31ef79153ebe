// Stands in for UnityEngine.Component, Behaviour and ScriptableObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_go;
        internal bool awoken;

        public GameObject gameObject => m_go;
        public Transform transform => m_go?.transform;
        public string tag { get => m_go.tag; set => m_go.tag = value; }
        /// <summary>
        /// A plain string comparison here: a tag that is not defined just gives false, unlike
        /// Unity, which reports an error for it.
        /// </summary>
        public bool CompareTag(string t) => m_go.tag == t;

        public T GetComponent<T>() => m_go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_go.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool enableSent; // OnEnable delivered, OnDisable not yet
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_go != null && m_go.Alive) PlayerLoopRunner.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_go != null && m_go.Alive;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Cloner.New(type);
            Cloner.FillDefaults(so);
            PlayerLoopRunner.Invoke(so, "Awake");
            PlayerLoopRunner.Invoke(so, "OnEnable");
            return so;
        }
    }
}
