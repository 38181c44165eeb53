// Stand-in for UnityEngine.UI's Image (keeps its values, draws nothing).
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
        public bool preserveAspect;
    }
}
