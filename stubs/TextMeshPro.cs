// Stand-in for TextMeshPro (TMPro): the text component, font asset and settings that the mod's lobby
// indicator and the options menu use. It holds what is set; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }

    public class TMP_FontAsset : Object { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset;
    }

    public class TextMeshProUGUI : Behaviour
    {
        public string text;
        public Color color = Color.white;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
        public bool raycastTarget = true;
    }
}
