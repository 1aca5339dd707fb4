// Stands in for the Unity engine: built-in components (Camera, Canvas, CanvasGroup, AudioSource, Animator, ...); they hold values and draw or play nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// If no active object tagged MainCamera has a Camera, this stub may build one through
        /// EngineHost, unlike Unity, which returns null.
        /// </summary>
        public static Camera main =>
            GameObject.all.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == "MainCamera").Select(g => (Camera)g.GetComponentHere(typeof(Camera))).FirstOrDefault(c => c != null)
            ?? EngineHost.MakeMissingRoot("Main Camera", "MainCamera")?.GetComponent<Camera>();
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public float fieldOfView { get; set; } = 60f;
        public float aspect => (float)Screen.width / Screen.height;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public float depth { get; set; }
        public void Render() { }
        /// <summary>
        /// Both screen and world conversions return the point unchanged, unlike Unity, which
        /// projects through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 ViewportToWorldPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
    }

    public sealed class Canvas : Behaviour
    {
        // The layout pass: the content size fitters set their sizes.
        public static void ForceUpdateCanvases() => UI.ContentSizeFitter.UpdateAll();
        public static event Action willRenderCanvases;
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { Canvas c = this; foreach (Canvas p in GetComponentsInParent<Canvas>(true)) c = p; return c; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // As in the engine: every enabled group above (up to one that ignores its parents) must allow it.
        internal static bool AllowAbove(Transform t, Func<CanvasGroup, bool> allows)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group;
                if (!t.TryGetComponent(out group) || !group.enabled) continue;
                if (!allows(group)) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }
    }

    public sealed class CanvasRenderer : Component
    {
        float alphaValue = 1f;
        public Color color { get; set; } = Color.white;
        public bool cull { get; set; }
        public int absoluteDepth => 0;
        public void SetAlpha(float alpha) => alphaValue = alpha;
        public float GetAlpha() => alphaValue;
        public void SetColor(Color c) => color = c;
        public Color GetColor() => color;
        public void Clear() { }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera is ignored and the result is always true here, unlike Unity, which
            // projects through the camera and returns false when the point misses the rectangle's
            // plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = screenPoint;
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect.rect.Contains((Vector2)rect.InverseTransformPoint(screenPoint));
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => RectangleContainsScreenPoint(rect, screenPoint);
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
    }

    public class AudioBehaviour : Behaviour { }

    // Plays nothing: isPlaying holds while a clip would run, measured in simulated time.
    public sealed class AudioSource : AudioBehaviour
    {
        float stopAt = -1f;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool isPlaying => stopAt >= 0f && (loop || Time.time < stopAt);
        public void Play() { stopAt = Time.time + (clip != null ? clip.length : 0f); }
        /// <summary>
        /// The delay is ignored here, so playback counts from now, unlike Unity, which waits that
        /// many samples first.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { stopAt = Time.time + delay + (clip != null ? clip.length : 0f); }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { stopAt = -1f; }
        /// <summary>
        /// Pausing here clears playback just as Stop does, so UnPause cannot resume it, unlike
        /// Unity, which keeps the position and resumes.
        /// </summary>
        public void Pause() { stopAt = -1f; }
        public void UnPause() { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash;
        internal float normalized;
        public float normalizedTime => normalized;
        public float length => 1f;
        public float speed => 1f;
        public int shortNameHash => nameHash;
        public int fullPathHash => nameHash;
        public bool IsName(string name) => Animator.StringToHash(name) == nameHash;
        public bool IsTag(string tag) => false;
    }

    // Runs no animation: it remembers the state it was told to play.
    public class Animator : Behaviour
    {
        int stateHash;
        float stateStart;
        readonly System.Collections.Generic.Dictionary<int, object> parameters = new System.Collections.Generic.Dictionary<int, object>();
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public static int StringToHash(string name) => name == null ? 0 : name.Aggregate(17, (h, c) => h * 31 + c);
        public void Play(string stateName) => Play(StringToHash(stateName));
        public void Play(string stateName, int layer) => Play(StringToHash(stateName));
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName));
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { stateHash = stateNameHash; stateStart = Time.time; }
        /// <summary>
        /// Each state counts as one second long here, so normalizedTime is the time since Play
        /// times speed, for example 0.5 after 25 frames at speed 1.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { nameHash = stateHash, normalized = (Time.time - stateStart) * speed };
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void ResetTrigger(string name) => parameters.Remove(StringToHash(name));
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public bool GetBool(string name) => parameters.TryGetValue(StringToHash(name), out object v) && (bool)v;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public int GetInteger(string name) => parameters.TryGetValue(StringToHash(name), out object v) ? (int)v : 0;
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public float GetFloat(string name) => parameters.TryGetValue(StringToHash(name), out object v) ? (float)v : 0f;
        public void Rebind() { }
        public void Update(float deltaTime) { }
    }

    public class RuntimeAnimatorController : Object { }

    public sealed class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool playAutomatically { get; set; } = true;
        public bool Play() { isPlaying = true; return true; }
        public bool Play(string animation) { isPlaying = true; return true; }
        public void Stop() => isPlaying = false;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        Material materialInstance;
        // As in the engine, reading material gives the renderer a material instance of its own.
        public Material material { get => materialInstance ??= new Material((Shader)null); set => materialInstance = value; }
        /// <summary>
        /// Reading sharedMaterial here also creates the renderer's own instance, unlike Unity,
        /// where sharedMaterial never creates one.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector2 position) => transform.position = position;
        /// <summary>
        /// Forces are dropped and velocity never moves the transform, unlike Unity, which simulates
        /// the body.
        /// </summary>
        public void AddForce(Vector2 force) { }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }
}
