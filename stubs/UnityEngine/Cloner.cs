// Stand-in for Unity's Instantiate: clones a hierarchy and its serialized fields (public and [SerializeField]),
// pointing references inside the hierarchy at their copies. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldPositionStays = false)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var srcGo = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>();
            var clone = CloneTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
            var t = clone.transform;
            if (parent != null) t.SetParent(parent, worldPositionStays);
            if (pos.HasValue) t.position = pos.Value;
            if (rot.HasValue) t.rotation = rot.Value;
            if (parent == null && !pos.HasValue) { t.localPosition = srcGo.transform.position; t.localRotation = srcGo.transform.rotation; }
            if (clone.activeInHierarchy)
                foreach (var g in t.Hierarchy().Select(x => x.gameObject).ToList())
                    if (g.activeInHierarchy) foreach (var c in g.components.ToList()) Engine.Wake(c);
            return original is Component ? (Object)map[original] : clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            g.activeSelfValue = src.activeSelf;
            map[src] = g; map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var nc = g.AttachRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
                map[c] = nc;
            }
            foreach (Transform child in src.transform)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.SetParent(g.transform, false);
            }
            return g;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            // Every public or [SerializeField] field that is not readonly is taken, whatever its
            // type, while Unity's serializer skips types it cannot serialize, such as
            // dictionaries.
            for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(ScriptableObject) && k != typeof(object); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        /// <summary>Unity's serializer never leaves a serialized string, list, array or [Serializable] class null.</summary>
        internal static void InitSerialized(object o, int depth = 0)
        {
            if (depth > 5) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
                else if (!typeof(Object).IsAssignableFrom(t) && t.IsClass && t.IsDefined(typeof(SerializableAttribute)) && t.GetConstructor(Type.EmptyTypes) != null)
                { var v = Activator.CreateInstance(t); InitSerialized(v, depth + 1); f.SetValue(o, v); }
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || typeof(Delegate).IsAssignableFrom(t)) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in list) nl.Add(Copy(e, map));
                return nl;
            }
            if (t.IsDefined(typeof(SerializableAttribute)) && !t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var n = Activator.CreateInstance(t);
                CopyFields(v, n, map);
                return n;
            }
            // A value of a type not handled above is handed on as the same object, so the clone
            // shares it with the original, whereas Unity does not serialize such a field and the
            // clone keeps its own initial value.
            return v;
        }
    }
}
