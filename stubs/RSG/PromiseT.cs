// Replacement for the RSG promise library (promise of a value): settles once, chains Then/Catch/Finally.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise<T>
    {
        IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved);
        IPromise<U> Then<U>(Func<T, U> transform);
        IPromise Then(Func<T, IPromise> onResolved);
        IPromise Then(Action<T> onResolved);
        IPromise<T> Catch(Func<Exception, IPromise<T>> onRejected);
        IPromise<T> Catch(Func<Exception, T> onRejected);
        IPromise Catch(Action<Exception> onRejected);
        IPromise<T> Finally(Action onComplete);
        void Done();
    }

    public class Promise<T> : IPromise<T>
    {
        private bool _settled;
        private T _value;
        private Exception _error;
        private List<Action> _handlers = new List<Action>();

        public void Resolve(T value)
        {
            Settle(value, null);
        }

        public void Reject(Exception ex)
        {
            Settle(default(T), ex ?? new Exception("Rejected without an exception"));
        }

        private void Settle(T value, Exception error)
        {
            if (_settled)
            {
                // As in the non-generic stub, settling twice throws InvalidOperationException
                // here, where RSG throws PromiseStateException.
                throw new InvalidOperationException("The promise is already " + (_error == null ? "resolved" : "rejected"));
            }
            _settled = true;
            _value = value;
            _error = error;
            List<Action> handlers = _handlers;
            _handlers = null;
            foreach (Action handler in handlers)
            {
                handler();
            }
        }

        /// <summary>Runs one of the two now when settled, else when it settles.</summary>
        private void OnSettled(Action<T> onResolved, Action<Exception> onRejected)
        {
            Action run = () =>
            {
                if (_error == null)
                    onResolved(_value);
                else
                    onRejected(_error);
            };
            if (_settled)
                run();
            else
                _handlers.Add(run);
        }

        /// <summary>Settles result like the promise the handler returns; rejects it with what the handler throws.</summary>
        internal static void Chain(Promise<T> result, Func<IPromise<T>> next)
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

        /// <summary>Resolves result with the handler's value; rejects it with what the handler throws.</summary>
        private static void Compute<R>(Promise<R> result, Func<R> next)
        {
            R value;
            try
            {
                value = next();
            }
            catch (Exception ex)
            {
                result.Reject(ex);
                return;
            }
            result.Resolve(value);
        }

        public IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved)
        {
            Promise<U> result = new Promise<U>();
            OnSettled(v => Promise<U>.Chain(result, () => onResolved(v)), result.Reject);
            return result;
        }

        public IPromise<U> Then<U>(Func<T, U> transform)
        {
            Promise<U> result = new Promise<U>();
            OnSettled(v => Compute(result, () => transform(v)), result.Reject);
            return result;
        }

        public IPromise Then(Func<T, IPromise> onResolved)
        {
            Promise result = new Promise();
            OnSettled(v => Promise.Chain(result, () => onResolved(v)), result.Reject);
            return result;
        }

        public IPromise Then(Action<T> onResolved)
        {
            Promise result = new Promise();
            OnSettled(v => Promise.Run(result, () => onResolved(v)), result.Reject);
            return result;
        }

        public IPromise<T> Catch(Func<Exception, IPromise<T>> onRejected)
        {
            Promise<T> result = new Promise<T>();
            OnSettled(result.Resolve, ex => Chain(result, () => onRejected(ex)));
            return result;
        }

        public IPromise<T> Catch(Func<Exception, T> onRejected)
        {
            Promise<T> result = new Promise<T>();
            OnSettled(result.Resolve, ex => Compute(result, () => onRejected(ex)));
            return result;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            Promise result = new Promise();
            OnSettled(v => result.Resolve(), ex => Promise.Run(result, () => onRejected(ex)));
            return result;
        }

        /// <summary>Runs onComplete on both outcomes, then settles like this promise (or rejects with what it throws).</summary>
        public IPromise<T> Finally(Action onComplete)
        {
            Promise<T> result = new Promise<T>();
            OnSettled(v => Compute(result, () =>
            {
                onComplete();
                return v;
            }), ex => result.Reject(Promise.RunAfterRejection(onComplete, ex)));
            return result;
        }

        /// <summary>Ends a chain.</summary>
        public void Done()
        {
        }

        public static IPromise<T> Resolved(T value)
        {
            Promise<T> promise = new Promise<T>();
            promise.Resolve(value);
            return promise;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            Promise<T> promise = new Promise<T>();
            promise.Reject(ex);
            return promise;
        }

        /// <summary>Resolves with every value, in order, once all resolve; rejects with the first rejection.</summary>
        public static IPromise<IEnumerable<T>> All(IEnumerable<IPromise<T>> promises)
        {
            Promise<IEnumerable<T>> result = new Promise<IEnumerable<T>>();
            List<IPromise<T>> list = new List<IPromise<T>>(promises);
            T[] values = new T[list.Count];
            int remaining = list.Count;
            if (remaining == 0)
                result.Resolve(values);
            for (int i = 0; i < list.Count; i++)
            {
                int index = i;
                list[i].Then(value =>
                {
                    values[index] = value;
                    remaining--;
                    if (remaining == 0 && !result._settled)
                        result.Resolve(values);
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
