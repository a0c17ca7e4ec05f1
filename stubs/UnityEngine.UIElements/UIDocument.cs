// Stand-in for Unity's UnityEngine.UIElements UIDocument, PanelSettings and VisualTreeAsset (UXML reading):
// not Unity's code, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>Shows a VisualTreeAsset: each enable builds a fresh copy of the tree; disabling detaches it.</summary>
    public class UIDocument : MonoBehaviour
    {
        [SerializeField] VisualTreeAsset m_VisualTreeAsset;
        [SerializeField] PanelSettings m_PanelSettings;
        [SerializeField] float m_SortingOrder;
        [NonSerialized] VisualElement root;

        public VisualTreeAsset visualTreeAsset
        {
            get => m_VisualTreeAsset;
            set { if (m_VisualTreeAsset == value) return; m_VisualTreeAsset = value; if (root != null) Fill(); }
        }
        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set { m_PanelSettings = value; if (root != null && root.parent == null) root.ownPanel = Panel.For(value); }
        }
        public float sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        /// <summary>The tree while the document is enabled; after it is disabled, the last tree, detached.</summary>
        public VisualElement rootVisualElement
        {
            get { if (root == null && isActiveAndEnabled) Build(); return root ?? detached; }
        }
        VisualElement detached;

        void OnEnable() { if (root == null) Build(); }

        void OnDisable()
        {
            if (root == null) return;
            root.RemoveFromHierarchy();
            root.ownPanel = null;
            detached = root;
            root = null;
        }

        void Build()
        {
            root = new TemplateContainer { name = gameObject.name + "-container" };
            Fill();
            root.ownPanel = Panel.For(m_PanelSettings);
            VisualElement.MarkTree(root);
        }

        void Fill()
        {
            root.Clear();
            m_VisualTreeAsset?.CloneTree(root);
        }
    }

    public class PanelSettings : ScriptableObject
    {
        public RenderTexture targetTexture;
        [NonSerialized] internal Panel panel;
    }

    /// <summary>The panel of a PanelSettings (one shared panel for documents without one). Pick finds the top-most
    /// element under a point among the enabled documents of the panel, by sortingOrder.</summary>
    internal sealed class Panel : IPanel
    {
        static readonly Panel shared = new Panel(null);
        readonly PanelSettings settings;
        Panel(PanelSettings settings) { this.settings = settings; }
        internal static Panel For(PanelSettings s) => s == null ? shared : s.panel ??= new Panel(s);

        public VisualElement Pick(Vector2 point)
        {
            foreach (var doc in UIStandIn.Documents().Reverse())
                if (doc.panelSettings == settings && PickIn(doc.rootVisualElement, point) is VisualElement hit) return hit;
            return null;
        }

        internal static VisualElement PickIn(VisualElement e, Vector2 point)
        {
            if (e.resolvedStyle.display == DisplayStyle.None) return null;
            for (int i = e.kids.Count - 1; i >= 0; i--)
                if (PickIn(e.kids[i], point) is VisualElement hit) return hit;
            return e.pickingMode == PickingMode.Position && e.visible && e.worldBound.Contains(point) ? e : null;
        }
    }

    /// <summary>A parsed UXML file. Tags become the controls of the same name (unknown ones a VisualElement);
    /// attributes set the properties of the same name (name, text, value, label, choices, index, low-value, ...),
    /// plus class, style and enabled. ui:Template / ui:Instance are supported, and a top-level ui:Style: the class rules
    /// of its USS (`.class { prop: value; }`) go to the element that the tree is cloned into.</summary>
    public class VisualTreeAsset : ScriptableObject
    {
        [NonSerialized] XElement uxml;
        [NonSerialized] string path;

        /// <summary>Stand-in helper: reads a .uxml file.</summary>
        public static VisualTreeAsset FromFile(string path)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.name = Path.GetFileNameWithoutExtension(path);
            asset.path = Path.GetFullPath(path);
            try { asset.uxml = XDocument.Load(path).Root; }
            catch (Exception e) { throw new InvalidDataException($"UXML {path}: {e.Message}", e); }
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer { name = name };
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            if (uxml == null) return;
            var templates = uxml.Elements().Where(x => x.Name.LocalName == "Template")
                .ToDictionary(x => (string)x.Attribute("name"), x => FromFile(Resolve((string)x.Attribute("src"))));
            foreach (var x in uxml.Elements().Where(x => x.Name.LocalName == "Style"))
                foreach (var rule in File.ReadAllText(Resolve((string)x.Attribute("src"))).Split('}', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var r = rule.Split('{');
                    var s = new InlineStyle();
                    s.Parse(r[1]);
                    target.styleRules.Add((r[0].Trim().Substring(1), s));
                }
            foreach (var x in uxml.Elements())
                if (Make(x, templates) is VisualElement e) target.Add(e);
        }

        string Resolve(string src)
        {
            src = Uri.UnescapeDataString(src.Split('?')[0].Replace("project://database/", ""));
            return src.StartsWith("Assets/") ? Path.Combine(Engine.AssetsPath, src.Substring(7))
                 : src.StartsWith("/Assets/") ? Path.Combine(Engine.AssetsPath, src.Substring(8))
                 : Path.Combine(Path.GetDirectoryName(path), src);
        }

        static VisualElement Make(XElement x, Dictionary<string, VisualTreeAsset> templates)
        {
            string tag = x.Name.LocalName;
            if (tag == "Template" || tag == "Style") return null;
            VisualElement e;
            if (tag == "Instance") e = templates[(string)x.Attribute("template")].Instantiate();
            else
            {
                var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + tag);
                e = type != null && typeof(VisualElement).IsAssignableFrom(type) ? (VisualElement)Activator.CreateInstance(type) : new VisualElement();
            }
            // values last, so that choices and low/high values are there first
            foreach (var a in x.Attributes().Where(a => !a.IsNamespaceDeclaration).OrderBy(a => a.Name.LocalName is "value" or "index"))
                Apply(e, a.Name.LocalName, a.Value);
            foreach (var child in x.Elements())
                if (Make(child, templates) is VisualElement c) e.Add(c);
            return e;
        }

        static void Apply(VisualElement e, string key, string text)
        {
            switch (key)
            {
                case "class": foreach (var c in text.Split(' ', StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c); return;
                case "style": e.style.Parse(text); return;
                case "enabled": e.SetEnabled(bool.Parse(text)); return;
                case "template": return;
            }
            var p = e.GetType().GetProperty(key.Replace("-", ""), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (p == null || !p.CanWrite) return;
            var t = p.PropertyType;
            object v = t == typeof(string) ? text
                : t.IsEnum ? Enum.Parse(t, text.Replace("-", ""), true)
                : t == typeof(List<string>) ? text.Split(',').Select(s => s.Trim()).ToList()
                : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            p.SetValue(e, v);
        }
    }
}
