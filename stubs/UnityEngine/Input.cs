// Stand-in for UnityEngine's Input (mouse only), fed by StandIn.SetMouseButton.
namespace UnityEngine
{
    public static class Input
    {
        internal static bool held;
        internal static bool down;
        internal static bool up;

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only button 0 can give true here, while Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && down;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && up;
        }
    }
}
