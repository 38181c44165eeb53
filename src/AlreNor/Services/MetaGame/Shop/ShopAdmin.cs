/*
 * Admin-side shop operations: reads go straight to ShopSDK with true as the first flag, and writes
 * post JSON (and optionally an uploaded file) to "/admin/..." endpoints through DataLoader.GetOne.
 * Each write waits for the server's object, then fetches the catalogue and merges that object in
 * with AddCategory or AddProduct, so the cached catalogue follows the server. Asset calls go one
 * step further and, after the merge, move or delete the matching asset bundle file under the
 * streaming assets "medias" folder. The file step depends on the merged product or on a URL
 * captured beforehand.
 */
using System.IO;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using RSG;
using UnityEngine;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.MetaGame.Shop.Model;

namespace AlreNor.Services.MetaGame.Shop
{
    public static class ShopAdmin
    {
        public static IPromise<ShopCatalogue> SyncCatalogue()
        {
            return ShopSDK.SyncCatalogue(true);
        }

        public static IPromise<ShopCatalogue> GetCatalogue(bool forceReset=false)
        {
            // forceReset is passed through to ShopSDK; the third argument is always false here.
            return ShopSDK.GetCatalogue(true, forceReset, false);
        }

        public static IPromise<List<ShopCategory>> GetCategories()
        {
            return ShopSDK.GetCategories(true);
        }

        public static IPromise<ShopCategory> GetCategory(string categoryId)
        {
            return ShopSDK.GetCategory(categoryId, true);
        }

        public static IPromise<ShopProduct> GetProduct(string categoryId, string productId)
        {
            return ShopSDK.GetProduct(categoryId, productId, true);
        }

        public static IPromise<ShopCategory> CreateCategory(JSONObject categoryJSON)
        {
            // The promise resolves with the category parsed from the server response, not with
            // anything AddCategory returns.
            return DataLoader.GetOne<ShopCategory>("/admin/shop/category/create", "category", categoryJSON, null, true, null, true).Then(category => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    shopCatalogue.AddCategory(category, true);
                    return category;
                });
            });
        }

        public static IPromise<ShopCategory> UpdateCategory(JSONObject categoryJSON)
        {
            // Update follows exactly the same path as create, so the catalogue receives created
            // and edited categories through the same AddCategory call.
            return DataLoader.GetOne<ShopCategory>("/admin/shop/category/update", "category", categoryJSON, null, true, null, true).Then(category => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    shopCatalogue.AddCategory(category, true);
                    return category;
                });
            });
        }

        public static IPromise<ShopProduct> CreateProduct(JSONObject productJSON, FormFile file)
        {
            // The extra arguments up to file let the product JSON be sent along with an uploaded
            // file; file is passed as given, so a null file is DataLoader's to handle.
            return DataLoader.GetOne<ShopProduct>("/admin/shop/product/create", "product", productJSON, null, true, null, true, false, false, true, file).Then(product => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    shopCatalogue.AddProduct(product, true);
                    return product;
                });
            });
        }

        public static IPromise<ShopProduct> UpdateProduct(JSONObject productJSON, FormFile file)
        {
            return DataLoader.GetOne<ShopProduct>("/admin/shop/product/update", "product", productJSON, null, true, null, true, false, false, true, file).Then(product => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    shopCatalogue.AddProduct(product, true);
                    return product;
                });
            });
        }

        #region Assets
        /****************************************************************/
        /* Assets                                                       */
        /****************************************************************/
        public static IPromise<ShopProduct> AddAsset(ShopProduct product, string assetId, string assetType, FormFile file)
        {
            // The product is identified only by its category and product ids; the JSON carries no
            // other product fields, and assetType goes out as "source_type".
            var postData = new JSONObject
            {
                {"category_id", product.CategoryId},
                {"product_id", product.ProductId},
                {"asset_id", assetId},
                {"source_type", assetType}
            };

            return DataLoader.GetOne<ShopProduct>("/admin/shop/product/asset/add", "product", postData, null, true, null, true, false, false, true, file).Then(newProduct => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    // AddProduct's return value, not newProduct, is what the later steps use and
                    // what is returned.
                    return shopCatalogue.AddProduct(newProduct, true);
                }).Then(catalogueProduct => {
                    // Only bundle assets touch the disk, and the move runs after the merge because
                    // MoveAssetBundle looks the asset up on the merged product; if that product
                    // has no such asset, nothing is moved.
                    if (assetType == "assetbundle") {
                        MoveAssetBundle(file, catalogueProduct, assetId);
                    }
                    return catalogueProduct;
                });
            });
        }

        public static IPromise<ShopProduct> UpdateAsset(ShopProduct product, string assetId, string assetType, FormFile file)
        {
            var postData = new JSONObject
            {
                {"category_id", product.CategoryId},
                {"product_id", product.ProductId},
                {"asset_id", assetId},
                {"source_type", assetType}
            };

            // Same flow as AddAsset, only the endpoint differs; a replaced bundle is moved onto
            // the path computed from the asset's current URL.
            return DataLoader.GetOne<ShopProduct>("/admin/shop/product/asset/update", "product", postData, null, true, null, true, false, false, true, file).Then(newProduct => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    return shopCatalogue.AddProduct(newProduct, true);
                }).Then(catalogueProduct => {
                    if (assetType == "assetbundle") {
                        MoveAssetBundle(file, catalogueProduct, assetId);
                    }
                    return catalogueProduct;
                });
            });
        }

        public static IPromise<ShopProduct> RemoveAsset(ShopProduct product, string assetId)
        {
            var postData = new JSONObject
            {
                {"category_id", product.CategoryId},
                {"product_id", product.ProductId},
                {"asset_id", assetId}
            };

            // The bundle URL is read from the product passed in, before the request; a missing
            // asset gives null, which makes RemoveAssetBundle a no-op.
            ShopProductAsset asset = product.GetAsset(assetId);
            string assetBundleURL = asset != null ? asset.URLAssetBundle : null;

            return DataLoader.GetOne<ShopProduct>("/admin/shop/product/asset/remove", "product", postData, null, true, null, true).Then(newProduct => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    return shopCatalogue.AddProduct(newProduct, true);
                }).Then(catalogueProduct => {
                    // Deletion happens only once the server call and the catalogue merge have both
                    // succeeded, so a failed request leaves the local file in place.
                    RemoveAssetBundle(assetBundleURL);
                    return catalogueProduct;
                });
            });
        }
        #endregion

        #region Product Packs
        /****************************************************************/
        /* Product Packs                                                       */
        /****************************************************************/

        public static IPromise<ShopProductPack> UpdateProductPack(JSONObject product, FormFile file)
        {
            // Packs are merged with AddProduct like ordinary products, but the response object is
            // read from the "product_packs" key.
            return DataLoader.GetOne<ShopProductPack>("/admin/product_packs/update", "product_packs", product, null, true, null, true, false, false, true, file).Then(productPack => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    shopCatalogue.AddProduct(productPack, true);
                    return productPack;
                });
            });
        }


        public static IPromise<ShopProductPack> CreateProductPack(JSONObject product, FormFile file)
        {
            return DataLoader.GetOne<ShopProductPack>("/admin/product_packs/create", "product_packs", product, null, true, null, true, false, false, true, file).Then(productPack => {
                return ShopSDK.GetCatalogue(true).Then(shopCatalogue => {
                    shopCatalogue.AddProduct(productPack, true);
                    return productPack;
                });
            });
        }
        #endregion

        /// <summary>
        /// Places an uploaded bundle where the asset's URL says it lives: GetAssetBundleInfos
        /// splits the URL into a folder (Item1) and a name (Item2), giving
        /// streamingAssetsPath/medias/Item1/Item2.assetbundle. It returns without doing anything
        /// when the upload has no local path, the asset is missing or the asset has no bundle.
        /// </summary>
        private static void MoveAssetBundle(FormFile file, ShopProduct product, string assetId)
        {
            ShopProductAsset asset = product.GetAsset(assetId);
            if (file.Path == null || asset == null || !asset.HasAssetBundle) {
                return;
            }

            Tuple<string, string> urlInfos = DevTools.Media.GetAssetBundleInfos(asset.URLAssetBundle);
            string assetBundlePath = Application.streamingAssetsPath + "/medias/" + urlInfos.Item1;
            // The folder is created first because File.Move does not create missing directories.
            if (!Directory.Exists(assetBundlePath)) {
                Directory.CreateDirectory(assetBundlePath);
            }
            // File.Move throws if the target file already exists, and that exception is raised
            // inside the promise callback that called this method.
            File.Move(file.Path, assetBundlePath + "/" + urlInfos.Item2 + ".assetbundle");
        }

        /// <summary>
        /// Rebuilds the same medias/Item1/Item2.assetbundle path that MoveAssetBundle writes to, so
        /// it removes the file a move placed there; a null URL or a file that is not there is
        /// simply skipped.
        /// </summary>
        private static void RemoveAssetBundle(string assetBundleURL)
        {
            if (assetBundleURL == null) {
                return;
            }

            Tuple<string, string> urlInfos = DevTools.Media.GetAssetBundleInfos(assetBundleURL);
            string assetBundlePath = Application.streamingAssetsPath + "/medias/" + urlInfos.Item1 + "/" + urlInfos.Item2 + ".assetbundle";
            if (File.Exists(assetBundlePath)) {
                File.Delete(assetBundlePath);
            }
        }
    }
}
