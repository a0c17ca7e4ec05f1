// Stand-in for Unity's Animator, AnimationCurve and Keyframe: not Unity's code, written from the game's calls.
// The Animator plays nothing and keeps the parameter values set; AnimationCurve evaluates its keys for real
// (cubic Hermite between keys with their tangents, clamped before the first and after the last key).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>Stand-in only: the parameter list of the controller asset (in Unity it comes from the asset).</summary>
        public AnimatorControllerParameter[] parameters = Array.Empty<AnimatorControllerParameter>();
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController != null ? runtimeAnimatorController.parameters.ToArray() : Array.Empty<AnimatorControllerParameter>();

        /// <summary>A stable hash of the name (FNV-1a; Unity's own hash function is not needed, only equality).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetInteger(string name, int value) => values[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => values[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public void SetBool(string name, bool value) => values[StringToHash(name)] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
    }

    public struct Keyframe
    {
        [field: SerializeField] public float time { get; set; }
        [field: SerializeField] public float value { get; set; }
        [field: SerializeField] public float inTangent { get; set; }
        [field: SerializeField] public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = Array.Empty<Keyframe>();   // sorted by time

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>A copy of the keys, sorted by time.</summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Curve.Clone();
            set => m_Curve = (value ?? Array.Empty<Keyframe>()).OrderBy(x => x.time).ToArray();
        }
        public int length => m_Curve.Length;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time)
        {
            var k = m_Curve;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value; // stepped key
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }
}
