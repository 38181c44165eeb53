/*
 * Keeps a spawned balancing object pinned to the world point under a screen-space hook transform,
 * converting that point through the ProCamera2D camera every frame. The object is created on
 * enable and destroyed on disable. Awake also resets the player camera zoom and recenters the
 * view.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using AlreNor.Tools.Extensions;
using UnityEngine;

public class BalancingPlayerManager : MonoBehaviour
{

	public Transform hookPoint;
	public GameObject balancingPrefab;
	Vector2 hookPos;

	GameObject balancing;
   
	private void Awake()
	{
		// hookPoint.position is read as screen coordinates; it is computed here because OnEnable,
		// which runs after Awake, spawns the prefab at this spot.
		hookPos = ProCamera2D.Instance.GetComponent<Camera>().ScreenToWorldPoint(hookPoint.position);
		
		if (PlayerController.camera != null)
		{
			PlayerController.camera.orthographicSize = PlayerController.initialCameraZoom;
			ProCamera2D.Instance.MoveCameraInstantlyToPosition(Vector2.zero);
		}
	}

	void OnEnable()
    {
	    balancing = Instantiate(balancingPrefab, hookPos, Quaternion.identity);
    }

    private void OnDisable()
    {
	    Destroy(balancing);
		balancing = null;
    }

    void Update()
	{
		hookPos = ProCamera2D.Instance.GetComponent<Camera>().ScreenToWorldPoint(hookPoint.position);
		
		if (balancing != null)
		{
			balancing.transform.position = hookPos;
		}
	}
}
