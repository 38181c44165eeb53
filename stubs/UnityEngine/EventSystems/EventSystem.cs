// Stand-in for UnityEngine.EventSystems' EventSystem: answers StandIn.SetPointerOverUI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem _current;

        public static EventSystem current
        {
            get { return _current ?? (_current = new EventSystem()); }
            set { _current = value; }
        }

        public bool IsPointerOverGameObject(int pointerId = -1)
        {
            return StandIn.pointerOverUI;
        }
    }
}
