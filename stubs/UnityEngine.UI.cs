// Stand-in for Unity's UI package (UnityEngine.UI): the parts' settings only, nothing is drawn.
namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic {
        public enum Type { Simple, Sliced }

        public Sprite sprite;
        public Type type;
    }

    public class CanvasScaler : Behaviour {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }
}
