// Stand-in for UnityEngine.Animator and AnimationEvent: the animator keeps its parameters; no
// animation is played.
using System.Collections.Generic;
using System.IO.Hashing;
using System.Text;

namespace UnityEngine
{
    public enum HumanBodyBones { Head = 10 }

    public class AnimationEvent { }

    public class Animator : Behaviour
    {
        Dictionary<int, object> parameters = new Dictionary<int, object>();

        public float speed { get; set; } = 1f;

        // Unity hashes parameter names with CRC-32.
        public static int StringToHash(string name) => (int)Crc32.HashToUInt32(Encoding.UTF8.GetBytes(name));

        /// <summary>
        /// Any id is stored, defined or not; Unity's Animator holds only its controller's
        /// parameters and warns about others.
        /// </summary>
        void Set(int id, object value) => parameters = new Dictionary<int, object>(parameters) { [id] = value };
        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => Set(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => Set(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, value);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);

        // No humanoid avatar here: a bone is the descendant transform named after it, if there is one.
        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == bone.ToString()) return t;
            return null;
        }
    }
}
