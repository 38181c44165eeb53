// Stand-in for UnityEngine's Application, Screen and Handheld (paths and version from StandIn).
namespace UnityEngine
{
    public static class Application
    {
        public static string streamingAssetsPath
        {
            get { return StandIn.StreamingAssetsPath; }
        }

        public static string persistentDataPath
        {
            get { return StandIn.PersistentDataPath; }
        }

        public static string version
        {
            get { return StandIn.Version; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 here, where Unity reports the real screen or window size.
        /// </summary>
        public static int width
        {
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("Handheld.Vibrate");
        }
    }
}
