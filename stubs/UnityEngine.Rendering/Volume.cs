// Stand-in for Unity's UnityEngine.Rendering volume framework (Volume, VolumeProfile, VolumeComponent,
// volume parameters) and the dynamic resolution handler: not Unity's code, written from the game's calls.
// Values are kept; no post-processing is run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value { get; set; }
        public bool overrideState { get; set; }

        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class Vector4Parameter : VolumeParameter<Vector4>
    {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }

    public enum DynamicResUpscaleFilter { CatmullRom = 0, EdgeAdaptiveScalingUpres = 2, TAAU = 3 }

    public class DynamicResolutionHandler
    {
        /// <summary>Picks the renderer's upscaler for a camera; there is no renderer, so nothing changes.</summary>
        public static void SetUpscaleFilter(Camera camera, DynamicResUpscaleFilter filter) { }
    }
}
