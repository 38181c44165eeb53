// Stand-in for TextMeshPro's TextMeshProUGUI (keeps its text).
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
    }
}
