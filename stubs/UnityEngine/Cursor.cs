// Stand-in for Unity's UnityEngine.Cursor: not Unity's code, written from the game's calls. Keeps the values set.
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
