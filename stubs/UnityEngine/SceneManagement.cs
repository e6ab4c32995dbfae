// Stand-in for UnityEngine.SceneManagement: scenes registered by the start program with a builder, loaded by
// name or build index at the end of a frame, keeping DontDestroyOnLoad objects and prefabs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static Scene active = new Scene { buildIndex = -1 };
        static int? pending;
        static AsyncOperation pendingOperation;

        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in only: the start program registers each scene of the build settings with its builder.</summary>
        public static void Register(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

        public static Scene GetActiveScene() => active;

        static int IndexOf(string name)
        {
            foreach (var s in scenes) if (s.Value.name == name) return s.Key;
            throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
        }

        /// <summary>
        /// An unknown name or index throws ArgumentException here. Unity's LoadScene logs an error
        /// instead and loads nothing.
        /// </summary>
        public static void LoadScene(string name) => LoadScene(IndexOf(name));
        public static void LoadScene(int buildIndex)
        {
            if (!scenes.ContainsKey(buildIndex)) throw new ArgumentException($"Scene with build index {buildIndex} is not in the build settings");
            pending = buildIndex;
        }

        public static AsyncOperation LoadSceneAsync(int buildIndex)
        {
            pendingOperation = new AsyncOperation();
            pending = buildIndex;
            return pendingOperation;
        }

        /// <summary>Called by the frame loop after deferred destroys: an async load first reports progress
        /// up to 0.9, then waits for allowSceneActivation.</summary>
        internal static void FinishPendingLoad()
        {
            if (pending == null) return;
            if (pendingOperation != null && !pendingOperation.isDone)
            {
                if (pendingOperation.progress < 0.9f) { pendingOperation.progress = Math.Min(0.9f, pendingOperation.progress + 0.15f); return; }
                if (!pendingOperation.allowSceneActivation) return;
            }
            int index = pending.Value;
            pending = null;
            Load(index);
            if (pendingOperation != null) { pendingOperation.progress = 1f; pendingOperation.isDone = true; pendingOperation = null; }
        }

        static void Load(int index)
        {
            foreach (var go in Engine.LiveObjects().Where(g => g.transform.parent == null && !g.persistent).ToList())
                Engine.DestroyNow(go);
            Scene previous = active;
            active = new Scene { name = scenes[index].name, buildIndex = index };
            Engine.loading = true;
            try { scenes[index].build(); }
            finally { Engine.loading = false; }
            var created = Engine.objects.Where(g => g.pendingLoad).ToList();
            foreach (var go in created) go.pendingLoad = false;
            foreach (var go in created) Engine.AwakeHierarchy(go);
            activeSceneChanged?.Invoke(previous, active);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            scenes.Clear();
            active = new Scene { buildIndex = -1 };
            pending = null;
            pendingOperation = null;
            activeSceneChanged = null;
            sceneLoaded = null;
        }
    }
}
