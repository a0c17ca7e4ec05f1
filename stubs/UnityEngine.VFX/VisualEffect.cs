// Stand-in for Unity's UnityEngine.VFX.VisualEffect: not Unity's code, written from the game's calls.
// No particles are simulated; the exposed values that are set are kept.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>True when the graph exposes the name; without a graph, when a value has been set.</summary>
        public bool HasBool(string name) => bools.ContainsKey(name);
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetBool(string name, bool b) => bools[name] = b;
    }
}
