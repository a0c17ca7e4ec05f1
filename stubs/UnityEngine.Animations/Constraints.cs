// Stand-in for Unity's UnityEngine.Animations constraints and the Animation Rigging package's Rig:
// not Unity's code, written from the game's calls. They keep the values set; no pose is solved.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        [field: SerializeField] public Transform sourceTransform { get; set; }
        [field: SerializeField] public float weight { get; set; }
    }

    /// <summary>What both constraints keep (the stand-in's shared base; Unity's share the IConstraint interface).</summary>
    public abstract class SourceConstraint : Behaviour
    {
        [SerializeField] List<ConstraintSource> sources = new List<ConstraintSource>();
        [field: SerializeField] public bool constraintActive { get; set; }
        [field: SerializeField] public bool locked { get; set; }
        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSources(List<ConstraintSource> list) { sources.Clear(); sources.AddRange(list); }
    }

    public class PositionConstraint : SourceConstraint { }
    public class RotationConstraint : SourceConstraint { }
}

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        [field: SerializeField] public float weight { get; set; } = 1f;
    }
}
