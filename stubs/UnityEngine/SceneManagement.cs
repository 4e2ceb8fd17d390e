// Stand-in for UnityEngine.SceneManagement: a scene is built by the builder that the host registered under its name.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads the scene at the end of the frame: every root not kept by DontDestroyOnLoad is destroyed, then the scene is built.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
    }
}
