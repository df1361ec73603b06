// Stand-in for the Unity engine (UnityEngine and UnityEngine.SceneManagement):
// objects that can be found again, components on a transform tree, and the few
// values the plug-in reads. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public class Object {
        /// <summary>Every object made, until it is destroyed.</summary>
        internal static readonly List<Object> known = new List<Object>();

        public string name;

        public Object() { known.Add(this); }

        /// <summary>
        /// The object leaves the found set at once, where Unity destroys it only at the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object obj) {
            known.Remove(obj);
            GameObject go = obj as GameObject;
            if (go == null) return;
            foreach (Component c in go.components) known.Remove(c);
            foreach (Transform child in go.transform.children) Destroy(child.gameObject);
        }

        /// <summary>
        /// The cast throws for a component, unlike Unity, which accepts a component and keeps its
        /// GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { ((GameObject)target).scene.name = "DontDestroyOnLoad"; }

        public static T FindObjectOfType<T>() where T : Object {
            T[] all = Resources.FindObjectsOfTypeAll<T>();
            return all.Length > 0 ? all[0] : null;
        }
    }

    public static class Resources {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object {
            List<T> found = new List<T>();
            foreach (Object o in Object.known) if (o is T) found.Add((T)o);
            return found.ToArray();
        }
    }

    public class GameObject : Object {
        public int layer;
        public string tag = "Untagged";
        public Scene scene;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// Only RectTransform is taken from the component types; unlike Unity, no other listed type
        /// is added to the object.
        /// </summary>
        public GameObject(string name, params Type[] components) {
            this.name = name;
            transform = Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
        }

        /// <summary>Adds a component and runs its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new() {
            // Only Awake runs; Unity also runs OnEnable here on an active object.
            T c = Attach(new T());
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (awake != null) awake.Invoke(c, null);
            return c;
        }

        T Attach<T>(T c) where T : Component {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component {
            foreach (Component c in components) if (c is T) return (T)c;
            return null;
        }
    }

    public class Component : Object {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

        public T GetComponentInChildren<T>() where T : Component { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>This object's components of type T, then its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>() where T : Component {
            List<T> found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found) where T : Component {
            foreach (Component c in t.gameObject.components) if (c is T) found.Add((T)c);
            foreach (Transform child in t.children) Collect(child, found);
        }

        public T GetComponentInParent<T>() where T : Component {
            for (Transform t = transform; t != null; t = t.parent) {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public class Transform : Component {
        public Transform parent;
        public readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform p, bool worldPositionStays) {
            if (parent != null) parent.children.Remove(this);
            parent = p;
            if (p != null) p.children.Add(this);
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta, offsetMin, offsetMax;
    }

    public class Behaviour : Component {
        public bool enabled = true;

        public bool isActiveAndEnabled { get { return enabled && known.Contains(this); } }
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour {
        public int cullingMask = -1;

        public static Camera[] allCameras { get { return Resources.FindObjectsOfTypeAll<Camera>(); } }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    public class Canvas : Behaviour {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float planeDistance = 100f;
        public int sortingOrder;
    }

    public class Material : Object {
        public Color color = Color.white;
    }

    public class Sprite : Object {
        public Vector4 border;
    }

    public class SpriteRenderer : Component {
        public Color color = Color.white;
    }

    public class LineRenderer : Component {
        public Material sharedMaterial;
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public Color(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f); } }
    }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
    }

    public struct Vector4 {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float sqrMagnitude { get { return x * x + y * y + z * z + w * w; } }
    }

    public static class Mathf {
        public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }
    }

    /// <summary>The host advances these.</summary>
    public static class Time {
        public static int frameCount;
        public static float unscaledTime;
    }

    public static class LayerMask {
        /// <summary>The layer names the game's project defines; the host fills them in.</summary>
        public static readonly Dictionary<string, int> layers = new Dictionary<string, int>();

        public static int NameToLayer(string layerName) {
            int layer;
            return layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public string name;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            // Only raises sceneLoaded, synchronously; unlike Unity, the load waits for no frame,
            // and a Single load destroys none of the current objects.
            if (sceneLoaded != null) sceneLoaded(new Scene { name = sceneName }, mode);
        }
    }
}
