using UnityEngine;

/// <summary>
/// Marks the level's finish line. PlayerController reads its SpriteRenderer.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class FinishScript : MonoBehaviour
{
}
