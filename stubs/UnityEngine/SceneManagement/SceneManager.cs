// Stand-in for UnityEngine.SceneManagement's SceneManager: scenes are the builders given to StandIn.AddScene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Destroys the loaded objects (not DontDestroyOnLoad ones), then builds the scene.</summary>
        public static void LoadScene(string sceneName)
        {
            StandIn.LoadScene(sceneName);
        }
    }
}
