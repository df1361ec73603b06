using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SFQoL {
    /// <summary>
    /// Overlay plumbing shared by the QoL mods: borrow the game's own UI font
    /// and rounded corners, build a correctly-sized and correctly-layered
    /// Canvas, and read each player's colour out of the scene.
    ///
    /// The mods differ in what they draw and where, never in how the plumbing
    /// behaves, so each one keeps its layout down here.
    /// </summary>
    internal static class Ui {
        static TMP_FontAsset font;
        static Sprite box;
        static bool boxSearched;
        static Camera menuCam;
        static float menuCamSearchAt;

        /// <summary>The game's own UI font, borrowed from winText so our text matches the pause menu and win banner.</summary>
        public static TMP_FontAsset Font {
            get {
                if (font == null) {
                    GameManager gm = GameManager.Instance;
                    // winText comes first; the name search is the fallback. A null result is not
                    // cached, so the next call tries again.
                    if (gm != null && gm.winText != null) font = gm.winText.font;
                    if (font == null) {
                        foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>()) {
                            if (f.name.StartsWith("Anton")) { font = f; break; }
                        }
                    }
                }
                return font;
            }
        }

        /// <summary>The game's rounded "box" sprite - the same corners the pause menu uses.</summary>
        public static Sprite BoxSprite {
            get {
                // Searched once only: if "box" is missing, BoxSprite stays null and rounded boxes
                // come out flat.
                if (box == null && !boxSearched) {
                    boxSearched = true;
                    foreach (Sprite s in Resources.FindObjectsOfTypeAll<Sprite>()) if (s.name == "box") { box = s; break; }
                }
                return box;
            }
        }

        /// <summary>The game puts its whole UI on this layer, not Default or UI.</summary>
        public static int MenuLayer {
            get {
                int l = LayerMask.NameToLayer("MENU");
                // Layer 31 is used when no layer is named MENU.
                return l >= 0 ? l : 31;
            }
        }

        /// <summary>
        /// Render through the game's own pause camera when it is up, so the
        /// overlay is drawn together with the game's menu UI. The camera is
        /// looked for at most once a second. When no such camera exists the
        /// canvas falls back to a screen-space overlay.
        /// </summary>
        public static void Attach(Canvas c) {
            if (c == null) return;
            if (menuCam == null || !menuCam.isActiveAndEnabled) {
                // Unscaled time keeps the once-a-second throttle running while the game is paused
                // at time scale 0.
                if (Time.unscaledTime >= menuCamSearchAt) {
                    menuCamSearchAt = Time.unscaledTime + 1f;
                    // Cleared first so a camera that has gone inactive is dropped even if no
                    // replacement turns up.
                    menuCam = null;
                    foreach (Camera cam in Camera.allCameras) {
                        // The camera must render MenuLayer; otherwise the canvas on that layer
                        // would not show.
                        if (cam.name == "Camera_Pause" && (cam.cullingMask & (1 << MenuLayer)) != 0) { menuCam = cam; break; }
                    }
                }
            }
            if (menuCam != null && menuCam.isActiveAndEnabled) {
                // Only reassigned on a change, so calling Attach every frame costs nothing once
                // settled.
                if (c.renderMode != RenderMode.ScreenSpaceCamera || c.worldCamera != menuCam) {
                    c.renderMode = RenderMode.ScreenSpaceCamera;
                    c.worldCamera = menuCam;
                    c.planeDistance = 1f;
                }
            } else if (c.renderMode != RenderMode.ScreenSpaceOverlay) c.renderMode = RenderMode.ScreenSpaceOverlay;
        }

        /// <summary>A screen-space overlay canvas that scales with the window, parented nowhere.</summary>
        public static Canvas MakeCanvas(string name, int order) {
            var go = new GameObject(name) { layer = MenuLayer };
            // The canvas survives scene loads; whoever made it must destroy it.
            Object.DontDestroyOnLoad(go);
            var canvas = go.AddComponent<Canvas>();
            // Overlay is set first; Attach may switch straight to the pause camera.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = order;
            Attach(canvas);
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // At 0.5, width and height are blended in log space: at 3840x1080 the scale is 2^0.5,
            // about 1.41.
            scaler.matchWidthOrHeight = 0.5f;
            return canvas;
        }

        /// <summary>A child RectTransform with a fixed anchor, for hand-placed UI.</summary>
        public static RectTransform Rect(Transform parent, string name) {
            // Children take the parent's layer, so everything stays on MenuLayer.
            var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            return rt;
        }

        /// <summary>
        /// A filled panel. Rounded borrows the game's "box" sprite and its
        /// border (which is what keeps the corners round at any size); plain
        /// is a flat quad for strips and rules, where rounding just smears.
        /// </summary>
        public static Image Box(Transform parent, string name, Color color, Vector2 pos, Vector2 size, bool rounded = false) {
            RectTransform rt = Rect(parent, name);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            var img = rt.gameObject.AddComponent<Image>();
            img.color = color;
            img.raycastTarget = false;
            if (rounded && BoxSprite != null) {
                img.sprite = BoxSprite;
                // Sliced only when the sprite has a border; a borderless sprite would just
                // stretch.
                if (BoxSprite.border.sqrMagnitude > 0f) img.type = Image.Type.Sliced;
            }
            return img;
        }

        /// <summary>Stretch a rect over its parent, inset on every side.</summary>
        public static void Fill(RectTransform rt, float inset) {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Inset 10 inside a 200x100 parent gives a 180x80 rect.
            rt.offsetMin = new Vector2(inset, inset);
            rt.offsetMax = new Vector2(-inset, -inset);
        }

        /// <summary>The game's UI font: the pause menu's title font, not TMP's default.</summary>
        public static TextMeshProUGUI Text(Transform parent, string name, string text, float size, Color color, TextAlignmentOptions align) {
            var t = Rect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
            if (Font != null) t.font = Font;
            t.fontSize = size;
            t.color = color;
            t.alignment = align;
            t.enableWordWrapping = false;
            t.richText = true;
            t.raycastTarget = false;
            t.text = text;
            return t;
        }

        /// <summary>
        /// A player's colour the way the game itself shows it: the character's
        /// own SetColorWhenDamaged startColor, falling back to the colour of
        /// the player's slot.
        /// </summary>
        public static Color PlayerColor(Controller c) {
            if (c != null) {
                var body = c.GetComponentInChildren<SpriteRenderer>();
                SetColorWhenDamaged col = body != null ? body.GetComponent<SetColorWhenDamaged>() : null;
                if (col == null) col = c.GetComponentInChildren<SetColorWhenDamaged>(true);
                // A start colour with alpha 0 counts as unset. Alpha is forced to 1 so a faded
                // character still gives a solid colour.
                if (col != null && col.startColor.a > 0f) {
                    Color p = col.startColor;
                    p.a = 1f;
                    return p;
                }
                ControllerHandler ch = ControllerHandler.Instance;
                // This fallback keeps the material's alpha, unlike SlotColor.
                if (ch != null && ch.colors != null && c.playerID >= 0 && c.playerID < ch.colors.Length && ch.colors[c.playerID] != null)
                    return ch.colors[c.playerID].color;
            }
            return Color.white;
        }

        /// <summary>The same palette the game assigns by slot.</summary>
        public static Color SlotColor(int id) {
            ControllerHandler ch = ControllerHandler.Instance;
            if (ch != null && ch.colors != null && id >= 0 && id < ch.colors.Length && ch.colors[id] != null) {
                Color color = ch.colors[id].color;
                color.a = 1f;
                return color;
            }
            return Color.white;
        }

        public static string Hex(Color c) {
            // Channels are clamped and truncated, not rounded: 0.5 becomes 127, "7F". Alpha is
            // left out.
            return "#"
                + ((int)(Mathf.Clamp01(c.r) * 255f)).ToString("X2")
                + ((int)(Mathf.Clamp01(c.g) * 255f)).ToString("X2")
                + ((int)(Mathf.Clamp01(c.b) * 255f)).ToString("X2");
        }

        public static string Colored(string text, Color c) {
            // A TMP rich-text tag; it only takes effect where richText is on, as Text sets it.
            return "<color=" + Hex(c) + ">" + text + "</color>";
        }

        public static Color WithAlpha(Color c, float a) {
            c.a = a;
            return c;
        }

        // Neutral greys, so the panels read as part of the game's UI rather than
        // competing with the player colours they sit above.
        public static readonly Color Panel = new Color(0.176f, 0.176f, 0.176f);  // base panel: the game's neutral dark grey
        public static readonly Color Strip = new Color(0.147f, 0.147f, 0.147f);  // header/footer: darker than the panel
        public static readonly Color Item = new Color(0.265f, 0.265f, 0.265f);   // lifted row behind a player's score
        public static readonly Color Grey = new Color(0.6f, 0.6f, 0.6f);
    }
}
