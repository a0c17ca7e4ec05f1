// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// ScriptableObject): not Unity's code, written from the game's calls. Messages are found by name as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model in memory. Objects get increasing instance IDs, and a
    /// destroyed flag makes ==, bool conversion and Equals treat them as null, as Unity's
    /// overloaded equality does. Each GameObject registers itself in Engine.gameObjects when
    /// constructed, and its Transform is attached as its first component. AddComponent also adds
    /// the types named by RequireComponent and wakes the new component through Engine when the
    /// object is active in the hierarchy. Destroy, SetActive, enabled, SetParent and Invoke hand
    /// off to Engine; SetActive and SetParent also pass each object's earlier activeInHierarchy
    /// value so Engine can compare states. Lookups skip destroyed objects, FindObjectsByType sorts
    /// its results by instance ID whatever sort mode is given, and Transform works out world
    /// position, rotation and scale from its parent chain on every read.
    /// </summary>
    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string _name;
        public virtual string name { get => _name ?? ""; set => _name = value; }

        public int GetInstanceID() => id;
        public override string ToString() => $"{name} ({GetType().Name})";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            if (t > 0f) Engine.After(t, () => Destroy(obj));
            else Engine.destroyQueue.Add(obj);
        }


        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, null, null, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, position, rotation);

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectsByType<T>(inactive, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindFirstObjectByType<T>(inactive);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sort);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
        {
            var all = Engine.gameObjects.Where(g => !g.destroyed && (inactive == FindObjectsInactive.Include || g.activeInHierarchy));
            IEnumerable<Object> found = typeof(GameObject).IsAssignableFrom(typeof(T)) ? all
                : all.SelectMany(g => g.components.Where(c => !c.destroyed && (inactive == FindObjectsInactive.Include || !(c is Behaviour b) || b.enabled)));
            return found.OfType<T>().OrderBy(o => o.GetInstanceID()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        public Transform transform { get; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag that
        /// is not defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene { get; internal set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene = SceneManager.GetActiveScene();
            transform = (Transform)AttachRaw(typeof(Transform));
            Engine.gameObjects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            var before = transform.Hierarchy().Select(t => t.gameObject.activeInHierarchy).ToList();
            activeSelfValue = value;
            Engine.ActivationChanged(this, before);
        }

        internal Component AttachRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            Cloner.InitSerialized(c);
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = AttachRaw(type);
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public Component GetComponent(Type t) => components.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => transform.Hierarchy().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();

    }

    public class Component : Object
    {
        GameObject go;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.CompareTag(t);
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, started, onEnableCalled;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy) Engine.SetEnabled(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopAllCoroutines() { foreach (var c in coroutines) c.done = true; }
        public void Invoke(string methodName, float time) => Engine.After(time, () => { if (this) Engine.Invoke(this, methodName); });
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Cloner.InitSerialized(so);
            Engine.Invoke(so, "Awake");
            Engine.Invoke(so, "OnEnable");
            return so;
        }
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            Vector3 pos = position; Quaternion rot = rotation;
            var before = Hierarchy().Select(t => t.gameObject.activeInHierarchy).ToList();
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            Engine.ActivationChanged(gameObject, before);
        }

        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list in this stub,
        /// where Unity throws a UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int i) => children[i];
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/')) { t = t.children.FirstOrDefault(c => c.name == part); if (t == null) return null; }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentValue) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        internal IEnumerable<Transform> Hierarchy() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Hierarchy()));

        public Matrix4x4 localToWorldMatrix => parentValue == null ? Matrix4x4.TRS(localPosition, localRotation, localScale) : parentValue.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => localToWorldMatrix.inverse.MultiplyPoint3x4(p);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Rotate(Vector3 euler, Space space = Space.Self)
        {
            var q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space space = Space.Self)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (space == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
    }
}
