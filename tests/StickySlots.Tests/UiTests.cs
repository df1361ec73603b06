/*
 * Tests the UI helpers against stubbed Unity and TextMeshPro objects. The first test follows one
 * canvas from creation through binding to a pause camera and falling back when that camera is
 * gone. The second test builds boxes and text under a canvas, checks which font is picked, and
 * checks how player colours and colour strings are derived.
 */
using HarmonyLib;
using SFQoL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace StickySlots.Tests {
    public class UiTests {
        [Fact]
        public void CanvasFollowsThePauseCamera() {
            // When the MENU layer exists, the canvas goes on it, and when MENU is missing it falls
            // back to layer 31, as checked below.
            LayerMask.layers["MENU"] = 8;
            Canvas canvas = Ui.MakeCanvas("Overlay", 5);
            Assert.Equal(8, canvas.gameObject.layer);
            Assert.Equal("DontDestroyOnLoad", canvas.gameObject.scene.name);
            Assert.Equal(RenderMode.ScreenSpaceOverlay, canvas.renderMode);
            Assert.Equal(5, canvas.sortingOrder);
            CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
            Assert.Equal(CanvasScaler.ScaleMode.ScaleWithScreenSize, scaler.uiScaleMode);
            Assert.Equal(new Vector2(1920, 1080), scaler.referenceResolution);
            Assert.Equal(0.5f, scaler.matchWidthOrHeight);
            LayerMask.layers.Remove("MENU");
            Assert.Equal(31, Ui.MakeCanvas("Other", 0).gameObject.layer);

            // Two cameras share the pause name, one culling layer 8 and the other layer 31, and
            // the second Attach binds to the one that culls 31.
            new GameObject("Camera_Pause").AddComponent<Camera>().cullingMask = 1 << 8;
            Camera pause = new GameObject("Camera_Pause").AddComponent<Camera>();
            pause.cullingMask = 1 << 31;
            // Called straight away, Attach leaves the canvas in overlay mode, and it switches to
            // camera mode only after unscaled time has moved on by one second.
            Ui.Attach(canvas);
            Assert.Equal(RenderMode.ScreenSpaceOverlay, canvas.renderMode);
            Time.unscaledTime += 1f;
            Ui.Attach(canvas);
            Assert.Equal(RenderMode.ScreenSpaceCamera, canvas.renderMode);
            Assert.Same(pause, canvas.worldCamera);
            Assert.Equal(1f, canvas.planeDistance);

            // Once the pause camera is destroyed, Attach returns to overlay, and Attach(null) must
            // not throw.
            Object.Destroy(pause.gameObject);
            Ui.Attach(canvas);
            Assert.Equal(RenderMode.ScreenSpaceOverlay, canvas.renderMode);
            Ui.Attach(null);
        }

        [Fact]
        public void PartsAndColours() {
            // A sprite named box with a border is what rounded boxes pick up and draw sliced.
            Sprite box = new Sprite { name = "box", border = new Vector4(4, 4, 4, 4) };
            Transform parent = Ui.MakeCanvas("Parts", 0).transform;
            Image rounded = Ui.Box(parent, "Rounded", Color.white, new Vector2(10, 20), new Vector2(300, 40), true);
            RectTransform rt = (RectTransform)rounded.transform;
            Assert.Same(parent, rt.parent);
            Assert.Equal(parent.gameObject.layer, rt.gameObject.layer);
            Assert.Equal(new Vector2(0.5f, 0.5f), rt.anchorMin);
            Assert.Equal(new Vector2(10, 20), rt.anchoredPosition);
            Assert.Equal(new Vector2(300, 40), rt.sizeDelta);
            Assert.False(rounded.raycastTarget);
            Assert.Same(box, rounded.sprite);
            Assert.Equal(Image.Type.Sliced, rounded.type);
            // Without the rounded flag, a box gets no sprite.
            Assert.Null(Ui.Box(parent, "Plain", Color.white, Vector2.zero, Vector2.one).sprite);
            // Fill stretches the anchors to the parent and insets each edge by the margin, so 3
            // gives an offsetMax of (-3, -3).
            Ui.Fill(rt, 3f);
            Assert.Equal(Vector2.one, rt.anchorMax);
            Assert.Equal(new Vector2(-3f, -3f), rt.offsetMax);

            // Both fonts exist, and Text chooses Anton SDF over Arial.
            new TMP_FontAsset { name = "Arial" };
            TMP_FontAsset anton = new TMP_FontAsset { name = "Anton SDF" };
            TextMeshProUGUI text = Ui.Text(parent, "Title", "Hi", 32f, Color.white, TextAlignmentOptions.Center);
            Assert.Same(anton, text.font);
            Assert.False(text.enableWordWrapping);
            Assert.True(text.richText);
            Assert.False(text.raycastTarget);
            // Clearing the cached font makes the next Text call take the font from the GameManager
            // win text.
            Traverse.Create(typeof(Ui)).Field("font").SetValue(null);
            GameManager gm = new GameObject("GameManager").AddComponent<GameManager>();
            gm.winText = new GameObject("WinText").AddComponent<TextMeshProUGUI>();
            gm.winText.font = new TMP_FontAsset { name = "Game" };
            Assert.Same(gm.winText.font, Ui.Text(parent, "Win", "", 10f, Color.white, TextAlignmentOptions.Center).font);

            ControllerHandler game = Host.Game();
            Controller c = Host.Join("Pad1", 1);
            // With no damage tint, the joined player gets the first game colour.
            Assert.Equal(game.colors[0].color, Ui.PlayerColor(c));
            c.GetComponentInChildren<SpriteRenderer>().gameObject.AddComponent<SetColorWhenDamaged>().startColor = new Color(0.2f, 0.4f, 0.6f, 0.5f);
            // A SetColorWhenDamaged start colour takes priority, and its alpha is forced to 1.
            Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), Ui.PlayerColor(c));
            Assert.Equal(Color.white, Ui.PlayerColor(null));
            Assert.Equal(game.colors[3].color, Ui.SlotColor(3));
            // Slot 3 reads the game colour table, while slot 4 falls back to white.
            Assert.Equal(Color.white, Ui.SlotColor(4));

            Color orange = new Color(1f, 0.5f, 0f);
            // A channel of 0.5 comes out as 7F (127) rather than 80, so orange becomes #FF7F00.
            Assert.Equal("#FF7F00", Ui.Hex(orange));
            Assert.Equal("<color=#FF7F00>x</color>", Ui.Colored("x", orange));
            Assert.Equal(0.25f, Ui.WithAlpha(orange, 0.25f).a);
        }
    }
}
