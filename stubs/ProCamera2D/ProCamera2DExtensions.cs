// Stand-in for ProCamera2D's ForwardFocus and NumericBoundaries extensions (plain: they hold their fields).
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DForwardFocus : MonoBehaviour
    {
        public float LeftFocus;
        public float RightFocus;
        public float TransitionSmoothness;
    }

    public class ProCamera2DNumericBoundaries : MonoBehaviour
    {
        public float LeftBoundary;
        public float RightBoundary;
        public float TopBoundary;
        public float BottomBoundary;
    }
}
