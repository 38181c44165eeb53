// Stand-in for ProCamera2D's camera component (plain: keeps its targets, moves only when told).
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public enum PC2DAddOrRemoveCameraTarget
    {
        Add,
        Remove
    }

    public class ProCamera2D : MonoBehaviour
    {
        public static ProCamera2D Instance { get; private set; }

        /// <summary>The transforms the camera follows, in the order they were added.</summary>
        public List<Transform> CameraTargets = new List<Transform>();

        private void Awake()
        {
            Instance = this;
        }

        public void AddCameraTarget(Transform targetTransform)
        {
            CameraTargets.Add(targetTransform);
        }

        public void RemoveCameraTarget(Transform targetTransform)
        {
            CameraTargets.Remove(targetTransform);
        }

        /// <summary>Moves the camera's transform to the point, keeping its depth.</summary>
        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
        }
    }
}
