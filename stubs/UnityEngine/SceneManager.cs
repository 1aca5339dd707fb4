// Stands in for the Unity engine: UnityEngine.SceneManagement (the old scene is destroyed, then EngineHost.SceneLoader builds the new one).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string sceneName;
        internal int index;
        public string name => sceneName ?? "";
        public string path => "Assets/Scenes/" + name + ".unity";
        public int buildIndex => index;
        public bool isLoaded => sceneName != null;
        public bool IsValid() => sceneName != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() => EngineHost.RootObjects.Where(g => !g.dontDestroyOnLoad).ToArray();
        public override int GetHashCode() => name.GetHashCode();
        public override bool Equals(object o) => o is Scene s && s.name == name;
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
    }

    public static class SceneManager
    {
        static Scene active = new Scene { sceneName = "", index = -1 };
        static readonly List<string> loadedNames = new List<string>();
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;
        public static int sceneCount => 1;
        /// <summary>
        /// This counts only the distinct scene names loaded so far, unlike Unity, which counts
        /// every scene in the build settings.
        /// </summary>
        public static int sceneCountInBuildSettings => loadedNames.Count;

        public static Scene GetActiveScene() => active;
        public static Scene GetSceneAt(int index) => active;
        public static Scene GetSceneByName(string name) => active.name == name ? active : new Scene();

        // As in the engine, the load happens at the end of the frame.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored, so an additive load still replaces the old scene, unlike Unity,
        /// which keeps it loaded alongside the new one.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineHost.pendingScene = sceneName;
        public static void LoadScene(int sceneBuildIndex) => LoadScene(loadedNames.ElementAtOrDefault(sceneBuildIndex) ?? sceneBuildIndex.ToString());
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            EngineHost.pendingScene = sceneName;
            EngineHost.pendingSceneOperation = op;
            return op;
        }

        internal static void Load(string sceneName)
        {
            Scene old = active;
            foreach (GameObject go in old.GetRootGameObjects()) go.DestroyNow();
            if (old.isLoaded && old.name != "") sceneUnloaded?.Invoke(old);
            if (!loadedNames.Contains(sceneName)) loadedNames.Add(sceneName);
            active = new Scene { sceneName = sceneName, index = loadedNames.IndexOf(sceneName) };
            Time.levelLoadTime = Time.scaledTime;
            EngineHost.SceneLoader?.Invoke(sceneName);
            activeSceneChanged?.Invoke(old, active);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Forget() { active = new Scene { sceneName = "", index = -1 }; }
    }
}
