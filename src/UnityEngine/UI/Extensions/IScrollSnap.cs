/*
 * Page-based scroll snapping: change or query the current page, toggle lerping, start a screen
 * change.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    internal interface IScrollSnap
    {
        void ChangePage(int page);
        void SetLerp(bool value);
        int CurrentPage();

        void StartScreenChange();
    }
}
