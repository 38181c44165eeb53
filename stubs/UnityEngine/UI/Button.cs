// Stand-in for UnityEngine.UI's Button (the host clicks with onClick.Invoke()).
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        // Listeners added at run time are not copied by Instantiate, as in Unity.
        private static readonly ConditionalWeakTable<Button, ButtonClickedEvent> Events = new ConditionalWeakTable<Button, ButtonClickedEvent>();

        public ButtonClickedEvent onClick
        {
            get { return Events.GetOrCreateValue(this); }
        }
    }
}
