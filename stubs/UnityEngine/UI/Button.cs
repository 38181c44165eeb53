// Stand-in for UnityEngine.UI's Button (the host clicks with onClick.Invoke()).
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        // Listeners added at run time are not copied by Instantiate, as in Unity.
        private static readonly ConditionalWeakTable<Button, UnityEvent> Events = new ConditionalWeakTable<Button, UnityEvent>();

        public UnityEvent onClick
        {
            get { return Events.GetOrCreateValue(this); }
        }
    }
}
