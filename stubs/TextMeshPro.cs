// Stand-in for TextMeshPro: a text's content and style as plain fields; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum FontStyles { Normal, Bold, Italic }

    public enum TextAlignmentOptions { Left, Center, Right }

    public enum TextWrappingModes { NoWrap, Normal }

    public class TMP_FontAsset : Object { }

    public abstract class TMP_Text : MonoBehaviour
    {
        public string text;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public Color color = new Color(1f, 1f, 1f);
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public bool raycastTarget = true;
        public float outlineWidth;
        public Color32 outlineColor;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
