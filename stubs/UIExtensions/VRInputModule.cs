// Stand-in for Unity UI Extensions' VRInputModule (plain: keeps the cursor position, clicks buttons, logs pointer moves).
namespace UnityEngine.UI.Extensions
{
    public static class VRInputModule
    {
        public static Vector3 cursorPosition;

        public static void PointerEnter(GameObject obj)
        {
            Debug.Log("VRInputModule: enter " + obj.name);
        }

        public static void PointerExit(GameObject obj)
        {
            Debug.Log("VRInputModule: exit " + obj.name);
        }

        /// <summary>Clicks the object's Button, if it has one.</summary>
        public static void PointerSubmit(GameObject obj)
        {
            Debug.Log("VRInputModule: submit " + obj.name);
            Button button = obj.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }
    }
}
