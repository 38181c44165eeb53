using System;
using AlreNor.Tools.Unity;
using RSG;

namespace AlreNor.Tools.Extensions
{
    public static class PromiseExtensions
    {
        /// <summary>
        /// Runs onResolved on the main thread (at once when already there). The returned promise
        /// resolves with the same value after it, or rejects with the rejection or its exception.
        /// </summary>
        public static IPromise<T> ThenInMainThread<T>(this IPromise<T> promise, Action<T> onResolved)
        {
            var result = new Promise<T>();
            promise.Then(value => MainThreadExecutor.Run(() =>
                {
                    onResolved(value);
                    result.Resolve(value);
                }))
                .Catch(error => result.Reject(error));
            return result;
        }

        /// <summary>
        /// Runs onRejected on the main thread; the returned promise then resolves with the default
        /// value. A resolution passes through.
        /// </summary>
        public static IPromise<T> CatchInMainThread<T>(this IPromise<T> promise, Action<Exception> onRejected)
        {
            var result = new Promise<T>();
            promise.Then(value => result.Resolve(value))
                .Catch(error => MainThreadExecutor.Run(() =>
                {
                    onRejected(error);
                    result.Resolve(default(T));
                }));
            return result;
        }
    }
}
