// Stand-in for UnityEngine's Camera (orthographic only, no rendering).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public Color backgroundColor = Color.black;

        /// <summary>The first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                // Ignores tags here: Unity's Camera.main takes only an enabled camera tagged
                // MainCamera.
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Ignores the camera's rotation, which Unity applies.
            Vector3 c = transform.position;
            float halfHeight = orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3(c.x + (position.x / Screen.width * 2f - 1f) * halfWidth,
                c.y + (position.y / Screen.height * 2f - 1f) * halfHeight, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float halfHeight = orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3(((position.x - c.x) / halfWidth + 1f) / 2f * Screen.width,
                ((position.y - c.y) / halfHeight + 1f) / 2f * Screen.height, position.z - c.z);
        }
    }
}
