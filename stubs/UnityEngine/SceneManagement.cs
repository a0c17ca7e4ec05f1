// Stand-in for Unity's UnityEngine.SceneManagement: scenes by name, loaded additively and empty (scene files are
// not written); objects created while a scene loads, or moved into it, belong to it. Not Unity's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string sceneName;
        public string name => sceneName;
        public bool isLoaded => sceneName != null && SceneManager.loaded.Contains(sceneName);
        public bool IsValid() => sceneName != null;
        public static bool operator ==(Scene a, Scene b) => a.sceneName == b.sceneName;
        public static bool operator !=(Scene a, Scene b) => a.sceneName != b.sceneName;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => sceneName?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        internal const string Boot = "Boot";
        internal static readonly List<string> loaded = new List<string>();
        static string active = Boot;

        /// <summary>Raised when a scene has loaded: a test or the host builds the scene's objects here, as its file would.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void Reset() { loaded.Clear(); loaded.Add(Boot); active = Boot; }
        public static Scene GetActiveScene() => new Scene { sceneName = active };
        public static Scene GetSceneByName(string name) => loaded.Contains(name) ? new Scene { sceneName = name } : default;

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            int frames = 0;
            void Step()
            {
                op.progress = Mathf.Min(0.9f, ++frames * 0.3f);
                if (frames < 3) { Engine.Post(Step); return; }
                // Single mode here keeps the Boot scene loaded, unlike Unity, which unloads every
                // other scene.
                if (mode == LoadSceneMode.Single) foreach (var s in loaded.Where(s => s != Boot).ToList()) Unload(s);
                if (!loaded.Contains(name)) loaded.Add(name);
                var scene = new Scene { sceneName = name };
                // The new scene is active only while sceneLoaded runs, and the previous one is
                // restored afterwards, unlike Unity, where a Single load leaves the new scene
                // active.
                string before = active; active = name;
                try { sceneLoaded?.Invoke(scene, mode); } finally { active = before; }
                op.Complete();
            }
            Engine.Post(Step);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            Engine.Post(() => { Unload(name); op.Complete(); });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);

        static void Unload(string name)
        {
            foreach (var g in Engine.gameObjects.Where(g => g.scene.sceneName == name && g.transform.parent == null).ToList()) Engine.DestroyNow(g);
            loaded.Remove(name);
        }
    }
}
