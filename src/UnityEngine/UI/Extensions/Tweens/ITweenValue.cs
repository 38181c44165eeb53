/*
 * Tween target that takes a completion percentage, gives its duration and time-scale setting,
 * checks that its target is valid, and is told when the tween finishes.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions.Tweens
{
    interface ITweenValue
    {
        void TweenValue( float floatPercentage );
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
        void Finished();
    }
}
