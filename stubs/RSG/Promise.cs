// Replacement for the RSG promise library (non-generic promise): settles once, chains Then/Catch/Finally.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise<U> Then<U>(Func<IPromise<U>> onResolved);
        IPromise Catch(Action<Exception> onRejected);
        IPromise Finally(Action onComplete);
        void Done();
    }

    public class Promise : IPromise
    {
        private bool _settled;
        private Exception _error;
        private List<Action> _handlers = new List<Action>();

        public void Resolve()
        {
            Settle(null);
        }

        public void Reject(Exception ex)
        {
            Settle(ex ?? new Exception("Rejected without an exception"));
        }

        private void Settle(Exception error)
        {
            if (_settled)
            {
                // Resolving or rejecting a promise that has already settled throws
                // InvalidOperationException in this stub, whereas RSG throws its own
                // PromiseStateException.
                throw new InvalidOperationException("The promise is already " + (_error == null ? "resolved" : "rejected"));
            }
            _settled = true;
            _error = error;
            List<Action> handlers = _handlers;
            _handlers = null;
            foreach (Action handler in handlers)
            {
                handler();
            }
        }

        /// <summary>Runs one of the two now when settled, else when it settles.</summary>
        private void OnSettled(Action onResolved, Action<Exception> onRejected)
        {
            Action run = () =>
            {
                if (_error == null)
                    onResolved();
                else
                    onRejected(_error);
            };
            if (_settled)
                run();
            else
                _handlers.Add(run);
        }

        public IPromise Then(Action onResolved)
        {
            Promise result = new Promise();
            OnSettled(() => Run(result, onResolved), result.Reject);
            return result;
        }

        public IPromise<U> Then<U>(Func<IPromise<U>> onResolved)
        {
            Promise<U> result = new Promise<U>();
            OnSettled(() => Promise<U>.Chain(result, onResolved), result.Reject);
            return result;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            Promise result = new Promise();
            OnSettled(result.Resolve, ex => Run(result, () => onRejected(ex)));
            return result;
        }

        public IPromise Finally(Action onComplete)
        {
            Promise result = new Promise();
            OnSettled(() => Run(result, onComplete), ex => result.Reject(RunAfterRejection(onComplete, ex)));
            return result;
        }

        /// <summary>Ends a chain.</summary>
        public void Done()
        {
        }

        /// <summary>Runs the action, then resolves result; rejects it with what the action throws.</summary>
        internal static void Run(Promise result, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                result.Reject(ex);
                return;
            }
            result.Resolve();
        }

        /// <summary>Settles result like the promise the handler returns; rejects it with what the handler throws.</summary>
        internal static void Chain(Promise result, Func<IPromise> next)
        {
            try
            {
                next().Then(result.Resolve).Catch(result.Reject);
            }
            catch (Exception ex)
            {
                result.Reject(ex);
            }
        }

        /// <summary>Runs onComplete after a rejection; answers what to reject with: what it throws, else ex.</summary>
        internal static Exception RunAfterRejection(Action onComplete, Exception ex)
        {
            try
            {
                onComplete();
            }
            catch (Exception thrown)
            {
                return thrown;
            }
            return ex;
        }

        public static IPromise Resolved()
        {
            Promise promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static IPromise Rejected(Exception ex)
        {
            Promise promise = new Promise();
            promise.Reject(ex);
            return promise;
        }

        /// <summary>Resolves when every promise has resolved; rejects with the first rejection.</summary>
        public static IPromise All(IEnumerable<IPromise> promises)
        {
            Promise result = new Promise();
            List<IPromise> list = new List<IPromise>(promises);
            int remaining = list.Count;
            if (remaining == 0)
                result.Resolve();
            foreach (IPromise promise in list)
            {
                promise.Then(() =>
                {
                    remaining--;
                    if (remaining == 0 && !result._settled)
                        result.Resolve();
                }).Catch(ex =>
                {
                    if (!result._settled)
                        result.Reject(ex);
                });
            }
            return result;
        }
    }
}
