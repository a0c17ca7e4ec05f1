// Stand-in for Unity's rendering API (Camera, textures, Material, Graphics, Gizmos, Screen, QualitySettings):
// not Unity's code, written from the game's calls. Nothing is drawn: values are kept, textures stay blank,
// and Camera.ScreenPointToRay computes a real ray from the camera's transform and field of view.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged "MainCamera", as in Unity.</summary>
        public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID).FirstOrDefault(c => c.CompareTag("MainCamera"));

        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        [field: SerializeField] public float depth { get; set; }
        [field: SerializeField] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        [field: SerializeField] public Color backgroundColor { get; set; }
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
        [field: SerializeField] public bool allowDynamicResolution { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>Would draw into targetTexture; there is no renderer, so it stays blank.</summary>
        public void Render() { }

        /// <summary>Ray from the near plane through a screen pixel (perspective projection).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (2f * pos.x / pixelWidth - 1f) * tan * aspect;
            float y = (2f * pos.y / pixelHeight - 1f) * tan;
            Vector3 dir = transform.rotation * new Vector3(x, y, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir.normalized);
        }
    }

    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        /// <summary>Counts the updates of the texture's contents (a copy into it counts).</summary>
        public uint updateCount { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; format = textureFormat;
        }

        /// <summary>Would copy pixels from RenderTexture.active; nothing is rendered, so the texture stays blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        [field: SerializeField] public int depth { get; set; }

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public static class Graphics
    {
        /// <summary>A GPU copy; both textures are blank here, so only the target's update count changes.</summary>
        public static void CopyTexture(Texture src, Texture dst) => dst.updateCount++;
    }

    /// <summary>Editor scene-view drawing: values kept, nothing drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio}Hz";
    }

    /// <summary>A fixed display: 1920x1080 at 60 Hz, offering a fixed list of resolutions.</summary>
    public static class Screen
    {
        static Resolution Res(int w, int h) => new Resolution { width = w, height = h, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        static readonly Resolution[] list = { Res(1280, 720), Res(1600, 900), Res(1920, 1080), Res(2560, 1440) };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution[] resolutions => (Resolution[])list.Clone();
        /// <summary>In full screen the set resolution, in a window the desktop's (as Unity reports it).</summary>
        public static Resolution currentResolution => fullScreen ? Res(width, height) : Res(1920, 1080);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }

        /// <summary>Stand-in only: back to the start values (Engine.Reset calls it).</summary>
        internal static void Reset() { width = 1920; height = 1080; fullScreen = true; }
    }

    /// <summary>The quality levels of Unity's HDRP template.</summary>
    public static class QualitySettings
    {
        static int level = 2;
        public static string[] names => new[] { "Performant", "Balanced", "High Fidelity" };
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            if (index >= 0 && index < names.Length) level = index;
        }

        /// <summary>Stand-in only: back to the start values (Engine.Reset calls it).</summary>
        internal static void Reset() { level = 2; vSyncCount = 1; RenderTexture.active = null; }
    }
}
