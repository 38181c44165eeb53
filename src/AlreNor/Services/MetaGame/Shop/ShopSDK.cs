using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using RSG;

namespace AlreNor.Services.MetaGame.Shop
{
    /// <summary>
    /// Holds the player's catalogue and the admin's, in memory and in the DataCache, and fetches
    /// them from the backend when needed.
    /// </summary>
    public static class ShopSDK
    {
        private static ShopCatalogue _catalogue;
        private static ShopCatalogue _adminCatalogue;

        public static IPromise<ShopCatalogue> SyncCatalogue(bool isAdmin)
        {
            return GetCatalogue(isAdmin, true);
        }

        /// <summary>
        /// Fetches when forced, when no catalogue is held, or when the held one is incomplete and
        /// allowIncomplete is false. A fetched catalogue is merged into the held one.
        /// </summary>
        public static IPromise<ShopCatalogue> GetCatalogue(bool isAdmin, bool forceReset = false, bool allowIncomplete = false)
        {
            ShopCatalogue held = GetHeld(isAdmin);
            if (!forceReset && held != null && (held.IsComplete || allowIncomplete))
            {
                return Promise<ShopCatalogue>.Resolved(held);
            }

            IPromise<APIResponse> request = isAdmin
                ? RequestHandler.PostAsAdmin("/admin/shop/catalogue/get")
                : RequestHandler.Post("/shop/catalogue/get");

            return request.Then(response =>
            {
                // Read again: another fetch may have finished meanwhile.
                ShopCatalogue catalogue = GetHeld(isAdmin) ?? new ShopCatalogue();
                catalogue.Init(response.Data["catalogue"].AsObject);
                if (isAdmin)
                    _adminCatalogue = catalogue;
                else
                    _catalogue = catalogue;

                catalogue.Save(isAdmin);
                return catalogue;
            });
        }

        public static IPromise<List<ShopCategory>> GetCategories(bool isAdmin)
        {
            return GetCatalogue(isAdmin).Then(catalogue => catalogue.Catalogue.Values.ToList());
        }

        /// <summary>
        /// A fallbackJSON holding a category answers at once, from the held catalogue when it has
        /// the id, else from the fallback itself, so building a product never waits on a fetch.
        /// </summary>
        public static IPromise<ShopCategory> GetCategory(string categoryId, bool isAdmin = false, JSONObject fallbackJSON = null, ShopProduct requester = null)
        {
            if (fallbackJSON != null && fallbackJSON.Has("category_id"))
            {
                ShopCatalogue held = GetHeld(isAdmin);
                if (held == null || !held.Catalogue.TryGetValue(categoryId, out ShopCategory heldCategory))
                {
                    heldCategory = new ShopCategory(fallbackJSON);
                }

                return Promise<ShopCategory>.Resolved(heldCategory);
            }

            return GetCatalogue(isAdmin).Then(catalogue => catalogue.Catalogue.TryGetValue(categoryId, out ShopCategory category)
                ? Promise<ShopCategory>.Resolved(category)
                : Promise<ShopCategory>.Rejected(new Exception("Unknown shop category: " + categoryId)));
        }

        public static IPromise<ShopProduct> GetProduct(string categoryId, string productId, bool isAdmin)
        {
            return GetCategory(categoryId, isAdmin).Then(category => category.Products.TryGetValue(productId, out ShopProduct product)
                ? Promise<ShopProduct>.Resolved(product)
                : Promise<ShopProduct>.Rejected(new Exception("Unknown shop product: " + categoryId + "/" + productId)));
        }

        public static IPromise<T> GetProduct<T>(string categoryId, string productId, bool isAdmin) where T : ShopProduct
        {
            return GetProduct(categoryId, productId, isAdmin).Then(product => (T)product);
        }

        /// <summary>
        /// Drops both catalogues, from memory and from the cache.
        /// </summary>
        public static void Reset()
        {
            _catalogue = null;
            _adminCatalogue = null;
            DataCache.RemoveOne(ShopCatalogue.CACHE_KEY);
            DataCache.RemoveOne(ShopCatalogue.ADMIN_CACHE_KEY);
        }

        /// <summary>
        /// The catalogue in memory, or else the one cached by an earlier launch.
        /// </summary>
        private static ShopCatalogue GetHeld(bool isAdmin)
        {
            if (isAdmin)
                return _adminCatalogue ?? (_adminCatalogue = DataCache.GetOne<ShopCatalogue>(ShopCatalogue.ADMIN_CACHE_KEY, false));

            return _catalogue ?? (_catalogue = DataCache.GetOne<ShopCatalogue>(ShopCatalogue.CACHE_KEY, false));
        }
    }
}
