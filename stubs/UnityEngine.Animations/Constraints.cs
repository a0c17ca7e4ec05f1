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

    public class PositionConstraint : Behaviour
    {
        [SerializeField] List<ConstraintSource> sources = new List<ConstraintSource>();
        [field: SerializeField] public bool constraintActive { get; set; }
        [field: SerializeField] public bool locked { get; set; }
        public int sourceCount => sources.Count;
        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSources(List<ConstraintSource> list) { sources.Clear(); sources.AddRange(list); }
    }

    public class RotationConstraint : Behaviour
    {
        [SerializeField] List<ConstraintSource> sources = new List<ConstraintSource>();
        [field: SerializeField] public bool constraintActive { get; set; }
        [field: SerializeField] public bool locked { get; set; }
        public int sourceCount => sources.Count;
        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSources(List<ConstraintSource> list) { sources.Clear(); sources.AddRange(list); }
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        [field: SerializeField] public float weight { get; set; } = 1f;
    }
}
