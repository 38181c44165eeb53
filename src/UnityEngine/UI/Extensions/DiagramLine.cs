/*
 * Gradient direction (vertical, horizontal, two diagonals) and a global or local mode.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public enum GradientDir { Vertical, Horizontal, DiagonalLeftToRight, DiagonalRightToLeft }
    public enum GradientMode { Global, Local }
}
