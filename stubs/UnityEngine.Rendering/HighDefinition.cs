// Stand-in for Unity's HDRP (UnityEngine.Rendering.HighDefinition: HDAdditionalCameraData and the volume
// components the game sets): not Unity's code, written from the game's calls. Values are kept; nothing renders.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum ClearColorMode { Sky = 0, Color = 1, None = 2 }

        public ClearColorMode clearColorMode = ClearColorMode.Sky;
        public Color backgroundColorHDR = new Color(0.025f, 0.07f, 0.19f, 0f);
        public bool allowDynamicResolution;
        public bool allowFidelityFX2SuperResolution;
    }

    public class Bloom : VolumeComponent { }

    public class MotionBlur : VolumeComponent { }

    public class Fog : VolumeComponent
    {
        public BoolParameter enableVolumetricFog = new BoolParameter(false);
    }

    public class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter gamma = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter gain = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }
}
