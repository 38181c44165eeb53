/*
 * Moves this object to follow the mouse, scaled by xSens and ySens, and reports trigger contacts
 * and left clicks to VRInputModule as pointer enter, exit and submit. The last collider entered is
 * kept so a click submits to it.
 */
namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/VR Cursor")]
    public class VRCursor : MonoBehaviour
    {
        public float xSens;

        public float ySens;

        private Collider currentCollider;

        private void Update()
        {
            var cursorPosition = new Vector3();
            cursorPosition.x = Input.mousePosition.x * xSens;
            cursorPosition.y = Input.mousePosition.y * ySens - 1; //Calibrated manually for my controller
            // Z keeps its current value, so the cursor moves only within its own plane.
            cursorPosition.z = transform.position.z;

            transform.position = cursorPosition;

            // update of the InputModule cursor position
            VRInputModule.cursorPosition = transform.position;

            //custom OnPointerClick
            if (Input.GetMouseButtonDown(0) && currentCollider)
            {
                VRInputModule.PointerSubmit(currentCollider.gameObject);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            VRInputModule.PointerEnter(other.gameObject);
            currentCollider = other;
        }

        private void OnTriggerExit(Collider other)
        {
            VRInputModule.PointerExit(other.gameObject);
            // Leaving any collider clears the stored one, so clicks submit nothing until another
            // trigger is entered.
            currentCollider = null;
        }
    }
}
