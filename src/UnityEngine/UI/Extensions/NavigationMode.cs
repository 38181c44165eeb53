using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Auto is the zero member, so an unset navigation mode reads Auto.
    /// </summary>
    public enum NavigationMode { Auto, Manual } //tells how the navigation was initiated
}
