// Stand-in for Unity's UnityEngine.Resources (asset loading): not Unity's code, written from the game's calls.
// Assets are files under Engine.AssetsPath (the output's Assets/ folder). A path is relative to it and has no
// extension, as in Unity; loaded assets are cached by path.
//   <path>.uxml         -> VisualTreeAsset (VisualTreeAsset.FromFile)
//   <path>.inputactions -> InputActionAsset (InputActionAsset.FromJson)
//   <path>.txt          -> TextAsset (its text)
//   <path>.json         -> {"$type": "ResearchObj", "displayName": "...", ...}: a ScriptableObject of that class
//                          (class name or full name), named after the file, then Awake/OnEnable as Unity does.
//   <path>.json         -> {"$prefab": "Zombie", "layer": 0, "position": {"x":0,"y":0,"z":0}, "scale": {...},
//                          "components": [{"$type": "EnemyAuthoring", field: value, ...}], "children": [{"$prefab": ...}]}
//                          a prefab: a GameObject in no scene (not found, not updated), active like a prefab asset,
//                          whose components are not awake until Instantiate clones it.
// Field values as Unity serializes them: public fields and [SerializeField] ones (also [field: SerializeField]
// properties by the property's name), inherited ones too; nested [Serializable] classes and structs (Vector3,
// Color, ...) as objects, lists and arrays as arrays, enums by name ("A, B" for flags) or number.
// A string in a field of a UnityEngine.Object type names another asset by path (a component type takes that
// component of the prefab); if no such file exists, an engine asset type (AudioClip, Texture2D, Sprite, ...)
// gets a blank placeholder of that name. An object {"$type": ...} there is an asset written inline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly string[] extensions = { ".json", ".uxml", ".inputactions", ".txt" };

        public static T Load<T>(string path) where T : Object => (T)LoadAsset(path, typeof(T));

        /// <summary>Every asset of type T in the folder at path (and its subfolders), by file path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object => LoadFolder(path, typeof(T)).Cast<T>().ToArray();

        /// <summary>Forgets the loaded assets, so the next Load reads the files again.</summary>
        public static AsyncOperation UnloadUnusedAssets() { cache.Clear(); var op = new AsyncOperation(); op.Complete(); return op; }

        internal static List<object> LoadFolder(string path, Type type)
        {
            var dir = Path.Combine(Engine.AssetsPath, path ?? "");
            if (!Directory.Exists(dir)) return null;
            return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Where(f => extensions.Contains(Path.GetExtension(f)))
                .OrderBy(f => f, StringComparer.Ordinal).Select(f => LoadFile(f, type)).Where(o => o != null).ToList();
        }

        internal static object LoadAsset(string path, Type type)
        {
            var file = extensions.Select(e => Path.Combine(Engine.AssetsPath, path + e)).FirstOrDefault(File.Exists);
            if (file != null) return LoadFile(file, type);
            bool engineAsset = typeof(Object).IsAssignableFrom(type) && type.Namespace == "UnityEngine" && type != typeof(Object)
                && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type);
            if (!engineAsset) return null;
            var key = path + ":" + type.FullName;
            if (!cache.TryGetValue(key, out var o)) cache[key] = o = Placeholder(type, Path.GetFileName(path));
            return o;
        }

        static object LoadFile(string file, Type type)
        {
            var key = Path.ChangeExtension(Path.GetRelativePath(Engine.AssetsPath, file), null).Replace('\\', '/');
            if (!cache.TryGetValue(key, out var o) || o is Object u && u == null)
            {
                var name = Path.GetFileNameWithoutExtension(file);
                switch (Path.GetExtension(file))
                {
                    case ".uxml": o = VisualTreeAsset.FromFile(file); break;
                    case ".inputactions": o = InputActionAsset.FromJson(File.ReadAllText(file)); break;
                    case ".txt": o = new TextAsset(File.ReadAllText(file)); break;
                    default:
                        using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                            o = Build(doc.RootElement, name, x => cache[key] = x);
                        break;
                }
                if (o is Object named && !(o is GameObject)) named.name = name;
                cache[key] = o;
            }
            return Pick(o, type);
        }

        static object Pick(object o, Type type)
            => type.IsInstanceOfType(o) ? o : o is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;

        static Object Placeholder(Type t, string name)
        {
            var ctor = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            var o = (Object)(ctor == null ? RuntimeHelpers.GetUninitializedObject(t)
                : ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray()));
            o.name = name;
            return o;
        }

        /// <summary>An asset written as JSON: a prefab or a ScriptableObject; made is told the object before its fields are read (for cycles).</summary>
        static object Build(JsonElement e, string name, Action<object> made)
        {
            if (e.TryGetProperty("$prefab", out _)) return BuildPrefab(e, null, made);
            var t = FindType(e.GetProperty("$type").GetString());
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            so.name = name;
            made?.Invoke(so);
            Fill(so, e);
            Engine.Invoke(so, "Awake");
            Engine.Invoke(so, "OnEnable");
            return so;
        }

        static GameObject BuildPrefab(JsonElement e, Transform parent, Action<object> made)
        {
            var go = new GameObject(e.TryGetProperty("$prefab", out var n) ? n.GetString() : "GameObject");
            if (parent == null) { go.activeSelfValue = false; made?.Invoke(go); }  // no Awake while it is built
            else go.transform.SetParent(parent, false);
            if (e.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
            if (e.TryGetProperty("position", out var p)) go.transform.localPosition = (Vector3)Read(p, typeof(Vector3));
            if (e.TryGetProperty("scale", out var s)) go.transform.localScale = (Vector3)Read(s, typeof(Vector3));
            if (e.TryGetProperty("components", out var cs))
                foreach (var c in cs.EnumerateArray())
                {
                    var t = FindType(c.GetProperty("$type").GetString());
                    Fill(go.GetComponent(t) ?? go.AddComponent(t), c);
                }
            if (e.TryGetProperty("children", out var ch))
                foreach (var c in ch.EnumerateArray()) BuildPrefab(c, go.transform, null);
            return parent == null ? Engine.AsPrefab(go) : go;
        }

        static Type FindType(string name)
        {
            if (!types.TryGetValue(name, out var t))
            {
                var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
                {
                    try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(y => y != null).ToArray(); }
                }).ToList();
                types[name] = t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name);
            }
            return t ?? throw new InvalidDataException($"[Resources] unknown $type '{name}'");
        }

        static void Fill(object target, JsonElement e)
        {
            var fields = Cloner.SerializedFields(target.GetType()).ToList();
            foreach (var p in e.EnumerateObject())
            {
                if (p.Name.StartsWith("$")) continue;
                var f = fields.FirstOrDefault(x => x.Name == p.Name || x.Name == "<" + p.Name + ">k__BackingField");
                if (f == null) Debug.LogWarning($"[Resources] {target.GetType().Name} has no serialized field '{p.Name}'");
                else f.SetValue(target, Read(p.Value, f.FieldType));
            }
        }

        static object Read(JsonElement e, Type t)
        {
            var k = e.ValueKind;
            if (k == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return k == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return k == JsonValueKind.True || k == JsonValueKind.Number && e.GetDouble() != 0;
            if (t.IsEnum) return k == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive)
                return Convert.ChangeType(k == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t))
                return k == JsonValueKind.String ? LoadAsset(e.GetString(), t) : Pick(Build(e, "", null), t);
            if (t.IsArray)
            {
                var items = e.EnumerateArray().Select(x => Read(x, t.GetElementType())).ToList();
                var a = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in e.EnumerateArray()) list.Add(Read(x, t.GetGenericArguments()[0]));
                return list;
            }
            var o = Activator.CreateInstance(t, true);  // a [Serializable] class or struct (boxed, filled in place)
            Fill(o, e);
            return o;
        }
    }
}
