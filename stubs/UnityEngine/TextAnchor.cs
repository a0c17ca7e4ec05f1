// Stand-in for Unity's UnityEngine.TextAnchor (used by UI Toolkit's unityTextAlign): not Unity's code, written from the game's calls.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
