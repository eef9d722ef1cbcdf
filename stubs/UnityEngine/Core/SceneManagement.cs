// Stand-in for UnityEngine.SceneManagement (Unity core): scenes are builders registered with StandIn.Host.RegisterScene.
using System;
using UnityEngine.Events;
using StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        internal static Scene s_active = new Scene(null, -1);

        // Unity declares UnityAction<Scene, LoadSceneMode>; the Events stand-in has no two-argument UnityAction, and callers only += methods.
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene() { return s_active; }

        // The load happens at the start of the next frame, as in Unity.
        public static void LoadScene(string sceneName) { Queue(sceneName, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Queue(sceneName, new AsyncOperation()); }

        // A later load replaces one still pending (its operation counts as done).
        static AsyncOperation Queue(string sceneName, AsyncOperation op)
        {
            if (World.PendingScene?.op is AsyncOperation replaced)
            {
                replaced.m_done = true;
            }
            World.PendingScene = (sceneName, op);
            return op;
        }

        internal static void RaiseUnloaded(Scene scene) { sceneUnloaded?.Invoke(scene); }
        internal static void RaiseLoaded(Scene scene) { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }

        internal static void Clear()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            s_active = new Scene(null, -1);
        }
    }
}
