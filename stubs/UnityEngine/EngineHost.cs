// Stands in for the Unity engine: the player loop, driven by the Player and by tests in process.
//
// Host API (UnityEngine.EngineHost):
//   Frame()                      one frame: time advances by Time.Step; keys pressed since the last frame are down;
//                                finished web requests complete; pending Start; Update; coroutines; Invoke;
//                                LateUpdate; end-of-frame coroutines; due Destroy; a pending scene load.
//   RunFor(seconds)              frames until that much simulated time has passed.
//   RunUntil(condition, max)     frames until the condition holds (true) or max simulated seconds pass (false).
//   SceneLoader                  builds a scene by name; SceneManager.LoadScene calls it after the old scene is destroyed.
//   RootObjects                  the root objects of the scene, the ones kept by DontDestroyOnLoad included.
//   PressKey(key)                the key is down for the next frame (GetKeyDown/GetKey), up the frame after (GetKeyUp).
//   MarkSceneContent(go)         marks an object made in place of scene or prefab content: a component that the code
//                                looks up on it and lacks is added, a missing child that Transform.Find names is made;
//                                while the scene holds such an object, GameObject.Find/FindWithTag make what is missing.
//   PictureTitle(texture)        the Title text of the PNG loaded into the texture (what a downloaded picture shows), else null.
//   IsSceneContent(go), QuitRequested (set by Application.Quit), Reset() (destroys everything, time to zero,
//                                PlayerPrefs re-read from the current GAME_DATA_DIR; for tests).
// To fill a script's fields before its Awake, make its object inactive, add the script, fill, then SetActive(true).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class PendingInvoke
        {
            public MonoBehaviour owner;
            public string methodName;
            public float due, repeatRate;
            public bool cancelled;
        }

        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<(Object target, float due)> destroys = new List<(Object, float)>();
        internal static readonly List<Func<bool>> webRequests = new List<Func<bool>>();   // each completes its request when done and answers true
        internal static string pendingScene;
        internal static AsyncOperation pendingSceneOperation;

        internal const float TimeTolerance = 1e-4f;   // simulated time adds up in float steps: a wait of n steps ends after n frames

        public static Action<string> SceneLoader { get; set; }
        public static bool QuitRequested { get; private set; }
        public static IEnumerable<GameObject> RootObjects => GameObject.all.Where(g => !g.destroyed && g.transform.parent == null).ToArray();

        public static void PressKey(KeyCode key) => Input.queued.Add(key);
        public static void MarkSceneContent(GameObject go) => go.sceneContent = true;
        public static bool IsSceneContent(GameObject go) => go.sceneContent;
        public static string PictureTitle(Texture2D texture) => texture?.title;

        public static void Frame()
        {
            Time.Advance();
            Input.NextFrame();
            foreach (Func<bool> complete in webRequests.ToArray()) if (complete()) webRequests.Remove(complete);
            RunStarts();
            ForEachRunning("FixedUpdate");
            ForEachRunning("Update");
            StepCoroutines(false);
            foreach (PendingInvoke inv in invokes.ToArray())
            {
                if (inv.cancelled || !inv.owner) { invokes.Remove(inv); continue; }
                if (Time.time + TimeTolerance < inv.due) continue;
                if (inv.repeatRate > 0f) inv.due += inv.repeatRate;
                else { invokes.Remove(inv); inv.owner.invokes.Remove(inv); }
                if (inv.owner.gameObject.activeInHierarchy || inv.repeatRate <= 0f) inv.owner.CallMessage(inv.methodName);
            }
            ForEachRunning("LateUpdate");
            StepCoroutines(true);
            foreach (var d in destroys.ToArray())
                if (Time.time + TimeTolerance >= d.due) { destroys.Remove(d); if (d.target) d.target.DestroyNow(); }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                AsyncOperation op = pendingSceneOperation;
                pendingScene = null;
                pendingSceneOperation = null;
                SceneManagement.SceneManager.Load(scene);
                op?.Complete();
            }
        }

        public static void RunFor(float seconds)
        {
            double end = Time.unscaledTimeValue + seconds - Time.Step / 2;
            while (Time.unscaledTimeValue < end && !QuitRequested) Frame();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            double end = Time.unscaledTimeValue + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTimeValue >= end || QuitRequested) return false;
                Frame();
            }
            return true;
        }

        public static void Reset()
        {
            foreach (GameObject go in RootObjects) go.DestroyNow();
            GameObject.all.Clear();
            pendingStarts.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            webRequests.Clear();
            pendingScene = null;
            pendingSceneOperation = null;
            QuitRequested = false;
            Input.queued.Clear();
            Input.down.Clear();
            Input.up.Clear();
            Time.ResetClock();
            Random.ResetState();
            PlayerPrefs.Unload();
            Resources.Forget();
            SceneManagement.SceneManager.Forget();
        }

        static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                MonoBehaviour[] due = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (MonoBehaviour mb in due)
                {
                    mb.startQueued = false;
                    if (mb.started || !mb || !mb.enabledNow) continue;
                    mb.started = true;
                    mb.CallMessage("Start");
                }
            }
        }

        static void ForEachRunning(string message)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.started && mb.enabledNow && !mb.destroyed) mb.CallMessage(message);
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.Ready(endOfFrame)) co.Step();
        }

        internal static void QueueDestroy(Object target, float delay) => destroys.Add((target, Time.time + Math.Max(0f, delay)));

        internal static void Quit()
        {
            foreach (GameObject go in GameObject.all.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken) mb.CallMessage("OnApplicationQuit");
            QuitRequested = true;
        }

        internal static int RootIndex(Transform t) => Array.IndexOf(RootObjects.ToArray(), t.gameObject);

        // While the scene holds an object made in place of its content, a global lookup that misses makes what the scene would have held.
        internal static GameObject MakeMissingRoot(string name, string tag)
        {
            if (!RootObjects.Any(g => g.sceneContent)) return null;
            var go = new GameObject(name) { sceneContent = true };
            if (tag != null) go.tag = tag;
            return go;
        }

        internal static Transform MakeMissingChild(Transform parent, string name)
        {
            var go = new GameObject(name) { sceneContent = true };
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        internal static GameObject MakePrefab(string name)
        {
            var go = new GameObject(name) { sceneContent = true, isAsset = true };
            GameObject.all.Remove(go);
            return go;
        }
    }
}
