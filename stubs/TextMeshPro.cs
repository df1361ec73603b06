// Stand-in for TextMeshPro (TMPro), Unity's text package: a text's settings only, nothing is drawn.
namespace TMPro {
    public class TMP_FontAsset : UnityEngine.Object { }

    public enum TextAlignmentOptions { Center }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic {
        public TMP_FontAsset font;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
        public bool richText;
        public string text;
    }
}
