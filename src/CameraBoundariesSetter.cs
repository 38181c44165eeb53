/*
 * Fits the ProCamera2D numeric boundaries to a level: the horizontal limits come from the x
 * positions of two scene objects found by name, and the vertical limits come from fixed fields.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using AlreNor.Tools.Extensions;

public class CameraBoundariesSetter : MonoBehaviour
{
    public ProCamera2DNumericBoundaries bounds;
    public string startName = "StartCamera";
    public string endName = "EndCamera";

    public float topBoundary = 5f;
    public float botBoundary = -5f;

    public void SetCameraBoundaries()
    {
        // GameObject.Find returns null when no active object has the name, so both markers must
        // exist when this is called.
        bounds.LeftBoundary = GameObject.Find(startName).transform.position.x;
        bounds.RightBoundary = GameObject.Find(endName).transform.position.x;
        
        bounds.BottomBoundary = botBoundary;
        bounds.TopBoundary = topBoundary;
    }
}
