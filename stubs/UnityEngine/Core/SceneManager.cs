// Stands in for UnityEngine.SceneManagement: LoadScene runs, at the end of the frame, the builder the start registered.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Stand-in only: registers the builder that makes a scene's objects.</summary>
        public static void RegisterBuilder(string sceneName, Action builder) => PlayerLoopRunner.RegisterBuilder(sceneName, builder);

        public static Scene GetActiveScene() => PlayerLoopRunner.activeScene;
        public static void LoadScene(string sceneName) => PlayerLoopRunner.pendingScene = sceneName;
    }
}
