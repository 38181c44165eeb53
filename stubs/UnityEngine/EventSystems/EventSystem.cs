// Stand-in for UnityEngine.EventSystems' EventSystem: answers StandIn.SetPointerOverUI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// Never null here, unlike Unity, where it stays null until an EventSystem is enabled in
        /// the scene.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();

        public bool IsPointerOverGameObject()
        {
            return StandIn.pointerOverUI;
        }
    }
}
