// Stand-in for Unity's UnityEngine.InputSystem (InputBinding, control display names): not Unity's code, written from the game's calls.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    /// <summary>One binding of an action: a control path, or a composite ("1DAxis", "2DVector") followed by its named parts.</summary>
    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4, IgnoreBindingOverrides = 8 }

        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        /// <summary>null: no override; "": overridden to nothing.</summary>
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
        public bool hasOverrides => overridePath != null;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this = default;
            this.path = path; this.action = action; this.groups = groups; this.processors = processors;
            this.interactions = interactions; this.name = name;
        }

        /// <summary>
        /// Of the options, only IgnoreBindingOverrides has any effect in this stub, unlike Unity,
        /// which also applies the others (for example, full names instead of short ones, and the
        /// device name kept).
        /// </summary>
        public string ToDisplayString(DisplayStringOptions options = default)
            => isComposite ? (name ?? path ?? "") : ControlName((options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath);

        public override string ToString() => $"{action}:{effectivePath}";

        /// <summary>Used as a mask: each field that is set must match (groups: one of the ';'-separated groups).</summary>
        internal bool Matches(InputBinding b)
        {
            // The action of the mask is never compared here, unlike Unity, where a mask that names
            // an action matches only bindings of that action.
            if (id != Guid.Empty && id != b.id) return false;
            if (path != null && !string.Equals(path, b.path, StringComparison.OrdinalIgnoreCase)) return false;
            if (name != null && !string.Equals(name, b.name, StringComparison.OrdinalIgnoreCase)) return false;
            var mine = groups?.Split(';');
            if (mine != null && !(b.groups ?? "").Split(';').Any(g => mine.Contains(g, StringComparer.OrdinalIgnoreCase))) return false;
            return true;
        }

        /// <summary>"&lt;Keyboard&gt;/k" -> "K", "&lt;Keyboard&gt;/leftShift" -> "Left Shift", "&lt;Mouse&gt;/leftButton" -> "LMB", "&lt;Mouse&gt;/scroll/up" -> "Scroll Up".</summary>
        internal static string ControlName(string controlPath)
        {
            if (string.IsNullOrEmpty(controlPath)) return "";
            int slash = controlPath.IndexOf('/');
            string control = slash >= 0 ? controlPath.Substring(slash + 1) : controlPath;
            switch (control.ToLowerInvariant())
            {
                case "leftbutton": return "LMB";
                case "rightbutton": return "RMB";
                case "middlebutton": return "MMB";
            }
            if (control.Length == 1) return control.ToUpperInvariant();
            return string.Join(" ", control.Split('/').Select(Words));
        }

        /// <summary>"leftShift" -> "Left Shift".</summary>
        static string Words(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(s[i - 1])) sb.Append(' ');
                sb.Append(i == 0 || s[i - 1] == ' ' ? char.ToUpper(c, CultureInfo.InvariantCulture) : c);
            }
            return sb.ToString();
        }
    }
}
