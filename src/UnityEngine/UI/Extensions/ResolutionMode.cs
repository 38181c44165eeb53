/*
 * Resolution choices: none, per segment, or per line.
 */
namespace UnityEngine.UI.Extensions
{
    public enum ResolutionMode { None, PerSegment, PerLine }
}
