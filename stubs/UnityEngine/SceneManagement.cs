// Stand-in for UnityEngine.SceneManagement: a scene is built by the builder that the example
// registers under its name, as Unity would load it from the scene file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public readonly struct Scene
    {
        private static int _lastHandle;
        internal readonly int handle;

        internal Scene(string name)
        {
            this.name = name;
            handle = ++_lastHandle;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        /// <summary>Stand-in only: what each scene holds, filled by the example.</summary>
        public static readonly Dictionary<string, Action> Builders = new();

        internal static readonly Scene DontDestroyOnLoadScene = new("DontDestroyOnLoad");
        private static Scene _activeScene;

        public static Scene GetActiveScene() => _activeScene;

        /// <summary>Single mode destroys every object not kept with DontDestroyOnLoad first.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it is not in the build");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                var roots = EngineLoop.Components.OfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
                foreach (var root in roots.Where(g => g.scene.handle != DontDestroyOnLoadScene.handle).ToList())
                {
                    EngineLoop.DestroyImmediate(root);
                }
            }
            _activeScene = new Scene(sceneName);
            EngineLoop.Deferred(build);
        }

        internal static void Reset() => _activeScene = default;
    }
}
