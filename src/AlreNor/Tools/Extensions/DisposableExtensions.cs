/*
 * Ties an IDisposable to a GameObject's lifetime. The first call adds a hidden component that
 * holds a list, later calls on the same object append to that list, and destroying the object
 * disposes each entry in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class DisposableExtensions
    {
        /// <summary>
        /// Disposes the subscription when the component's GameObject is destroyed.
        /// </summary>
        public static void TakeUntilDestroy(this IDisposable subscription, Component component)
        {
            // Reuses an existing trigger, so one component per GameObject collects every
            // subscription.
            DisposeOnDestroy trigger = component.GetComponent<DisposeOnDestroy>();
            if (trigger == null)
                trigger = component.gameObject.AddComponent<DisposeOnDestroy>();
            trigger.Subscriptions.Add(subscription);
        }

        private class DisposeOnDestroy : MonoBehaviour
        {
            public List<IDisposable> Subscriptions = new List<IDisposable>();

            private void OnDestroy()
            {
                foreach (IDisposable subscription in Subscriptions)
                    subscription.Dispose();
            }
        }
    }
}
