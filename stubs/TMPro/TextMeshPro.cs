// Stand-in for TextMesh Pro (TMPro.TMP_Text, TextMeshProUGUI) and its base UnityEngine.UI.Graphic:
// not Unity's code, written from the game's calls. Text and colour are kept; nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        [field: UnityEngine.SerializeField] public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}
