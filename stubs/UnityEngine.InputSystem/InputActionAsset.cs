// Stand-in for Unity's UnityEngine.InputSystem (InputActionAsset read from .inputactions JSON, InputActionMap, binding overrides as JSON): not Unity's code, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap : IEnumerable<InputAction>
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name ?? ""; }

        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => m_Actions;
        /// <summary>True while any of its actions is enabled.</summary>
        public bool enabled => m_Actions.Any(a => a.enabled);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var found = m_Actions.FirstOrDefault(a => InputActionAsset.Is(actionNameOrId, a.name, a.id));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return found;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
        public override string ToString() => name;
        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        internal readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public bool enabled => m_Maps.Any(m => m.enabled);

        internal static bool Is(string nameOrId, string name, Guid id) =>
            string.Equals(nameOrId, name, StringComparison.OrdinalIgnoreCase) ||
            (Guid.TryParse(nameOrId, out var g) && g == id);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var found = m_Maps.FirstOrDefault(m => Is(nameOrId, m.name, m.id));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'", nameof(nameOrId));
            return found;
        }

        /// <summary>"Map/Action", or an action name (the first map that has it), or an action id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash > 0)
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else if (actionNameOrId != null)
                found = m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'", nameof(actionNameOrId));
            return found;
        }

        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() => m_Maps.SelectMany(m => m.m_Actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // ---- binding overrides ----
        /// <summary>{"bindings":[{"action":"Map/Action","id":"binding id","path":"override path"}]}: only bindings with an override.</summary>
        public string SaveBindingOverridesAsJson()
        {
            var list = new JsonArray();
            foreach (var a in this)
                foreach (var b in a.m_Bindings.Where(b => b.hasOverrides))
                    list.Add(new JsonObject { ["action"] = a.ToString(), ["id"] = b.id.ToString(), ["path"] = b.overridePath, ["interactions"] = "", ["processors"] = "" });
            return new JsonObject { ["bindings"] = list }.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting) RemoveAllBindingOverrides();
            if (string.IsNullOrWhiteSpace(json)) return;
            using var doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("bindings", out var list)) return;
            foreach (var e in list.EnumerateArray())
            {
                var action = FindAction(Str(e, "action") ?? "");
                if (action == null || !Guid.TryParse(Str(e, "id"), out var id)) continue;
                int index = action.m_Bindings.FindIndex(b => b.id == id);
                // Only the path is taken from each entry, unlike Unity, which also applies the
                // entry's interactions and processors as overrides.
                if (index >= 0) action.SetOverride(index, Str(e, "path"));
            }
        }

        public void RemoveAllBindingOverrides() { foreach (var a in this) a.RemoveAllBindingOverrides(); }

        // ---- reading Unity's .inputactions JSON ----
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = doc.RootElement;
            asset.name = Str(root, "name") ?? "";
            foreach (var m in Array(root, "maps"))
            {
                var map = new InputActionMap(Str(m, "name")) { asset = asset };
                if (Guid.TryParse(Str(m, "id"), out var mapId)) map.id = mapId;
                foreach (var a in Array(m, "actions"))
                {
                    Enum.TryParse(Str(a, "type") ?? "Value", true, out InputActionType type);
                    var action = new InputAction(Str(a, "name"), type) { expectedControlType = Str(a, "expectedControlType"), actionMap = map };
                    if (Guid.TryParse(Str(a, "id"), out var actionId)) action.id = actionId;
                    map.m_Actions.Add(action);
                }
                foreach (var b in Array(m, "bindings"))
                {
                    var action = map.FindAction(Str(b, "action") ?? "");
                    if (action == null) continue;
                    action.m_Bindings.Add(new InputBinding
                    {
                        name = Str(b, "name") ?? "",
                        id = Guid.TryParse(Str(b, "id"), out var bid) ? bid : Guid.NewGuid(),
                        path = Str(b, "path") ?? "",
                        interactions = Str(b, "interactions") ?? "",
                        processors = Str(b, "processors") ?? "",
                        groups = Str(b, "groups") ?? "",
                        action = action.name,
                        isComposite = Bool(b, "isComposite"),
                        isPartOfComposite = Bool(b, "isPartOfComposite"),
                    });
                }
                asset.m_Maps.Add(map);
            }
            return asset;
        }

        static string Str(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        static bool Bool(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;
        static IEnumerable<JsonElement> Array(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToList() : new List<JsonElement>();
    }
}
