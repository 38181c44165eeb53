/*
 * Queues API requests in a list that is saved to DataCache after every change, so pending requests
 * survive a restart. Flush sends them one at a time in queue order, removes each one only after
 * its response succeeds, and calls itself again until the list is empty.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using RSG;

namespace AlreNor.Services.DevTools.Request
{
    public class RequestsPool
    {
        private const string CACHE_KEY = "POOLED_REQUESTS";
        
        private readonly List<APIRequest> _pooledRequests;

        public RequestsPool()
        {
            // The constructor reloads any requests saved under the same cache key, so every pool
            // instance starts from the shared saved queue.
            _pooledRequests = DataCache.GetList<APIRequest>(CACHE_KEY) ?? new List<APIRequest>();
        }

        public void AddRequest(APIRequest request)
        {
            _pooledRequests.Add(request);
            DataCache.CacheList(CACHE_KEY, _pooledRequests);
        }

        /// <summary>
        /// Resolves true once the queue is empty. If a request fails, the returned promise rejects
        /// and that request stays first in both the list and the cache, so the next Flush sends it
        /// again.
        /// </summary>
        public IPromise<bool> Flush()
        {
            if (_pooledRequests.Count == 0)
            {
                return Promise<bool>.Resolved(true);
            }
            
            var request = _pooledRequests[0];
            IPromise<APIResponse> promise;

            if (request.UseAdmin)
            {
                promise = RequestHandler.PostAsAdmin(request.Route, request.Parameters, request.UseAppSlug);
            }
            else
            {
                promise = RequestHandler.Post(request.Route, request.Parameters, request.UseAppSlug);   
            }

            return promise.Then(response =>
            {
                // The request is removed and the cache is saved before the next one is sent, so a
                // crash between requests does not send a finished one again.
                _pooledRequests.RemoveAt(0);
                DataCache.CacheList(CACHE_KEY, _pooledRequests);
                return Flush();
            });
        }
    }
}
