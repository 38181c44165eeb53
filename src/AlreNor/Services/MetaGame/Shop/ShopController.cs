/*
 * Wraps the shop SDK's catalogue lookups and builds purchase, activation, consumption and
 * starting-inventory flows on top of them, with every method returning an RSG promise. Read
 * methods pass straight through to ShopSDK. Write flows update the local ShopProduct, then post to
 * a /shop/product endpoint through DataLoader and merge the server's returned products back into
 * the catalogue from ShopSDK.GetCatalogue. Activation queries build on GetCategory and
 * GetCatalogue and read each category's active products. Non-IAP payments go through
 * MoneyController.MockPayment before any server call, and GameEvents records each purchase
 * attempt, success and failure.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Services.MetaGame.Shop.Model;
using RSG;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlreNor.Services.MetaGame.Shop
{
    public static class ShopController
    {
        public static IPromise<ShopCatalogue> SyncCatalogue()
        {
            return ShopSDK.SyncCatalogue(false);
        }

        public static IPromise<ShopCatalogue> GetCatalogue(bool forceReset = false)
        {
            return ShopSDK.GetCatalogue(false, forceReset);
        }

        public static IPromise<List<ShopCategory>> GetCategories()
        {
            return ShopSDK.GetCategories(false);
        }

        public static IPromise<ShopCategory> GetCategory(string categoryId)
        {
            return ShopSDK.GetCategory(categoryId, false);
        }

        public static IPromise<ShopProduct> GetProduct(string categoryId, string productId)
        {
            return ShopSDK.GetProduct(categoryId, productId, false);
        }

        /// <summary>
        /// Typed variant of GetProduct: T must derive from ShopProduct and have a parameterless
        /// constructor. LoadStartingInventory uses it with ShopProductPack.
        /// </summary>
        public static IPromise<T> GetProduct<T>(string categoryId, string productId)
            where T : ShopProduct, new()
        {
            return ShopSDK.GetProduct<T>(categoryId, productId, false);
        }

        /// <summary>
        /// Resolves with the category's first active product. If none is active and productId is
        /// given, it fetches that product and activates it. Otherwise it rejects with an error
        /// naming the category.
        /// </summary>
        public static IPromise<ShopProduct> GetCategoryActivated
            (string categoryId, string productId = null)
        {
            return GetCategoryAllActivated(categoryId)
                .Then(products =>
                {
                    if (products.Count > 0)
                    {
                        // Only the first active product is returned, even when more than one is
                        // active.
                        return Promise<ShopProduct>.Resolved(products[0]);
                    }

                    if (productId != null)
                    {
                        // ActivateProduct requires this product to be owned (Quantity of at least
                        // 1).
                        return GetProduct(categoryId, productId)
                            .Then(ActivateProduct);
                    }

                    return Promise<ShopProduct>.Rejected(
                        new Exception("No product is activated in this category : " + categoryId));
                });
        }

        public static IPromise<List<ShopProduct>> GetCategoryAllActivated(string categoryId)
        {
            return GetCategory(categoryId)
                .Then(shopCategory =>
                {
                    // The list may be empty. GetCategoryActivated and ActivateProduct both treat
                    // an empty list as nothing being active.
                    return Promise<List<ShopProduct>>.Resolved(shopCategory.GetActiveProdcuts());
                });
        }

        /// <summary>
        /// Reduces GetAllActivated to one product per category. For example, {"skins":[a,b],
        /// "hats":[]} becomes {"skins":a}: categories with no active product get no key.
        /// </summary>
        public static IPromise<Dictionary<string, ShopProduct>> GetActivated()
        {
            return GetAllActivated()
                .Then(activatedLists =>
                {
                    var dic = new Dictionary<string, ShopProduct>();

                    foreach (var keyValue in activatedLists)
                    {
                        if (keyValue.Value.Count == 0)
                            continue;
                        dic[keyValue.Key] = keyValue.Value[0];
                    }

                    return Promise<Dictionary<string, ShopProduct>>.Resolved(dic);
                });
        }

        public static IPromise<Dictionary<string, List<ShopProduct>>> GetAllActivated()
        {
            return GetCatalogue()
                .Then(shopCatalogue =>
                {
                    var result = new Dictionary<string, List<ShopProduct>>();

                    // Every category gets an entry, even one with an empty list, keyed by its
                    // CategoryId.
                    foreach (var shopCategory in shopCatalogue.Catalogue.Values)
                    {
                        result[shopCategory.CategoryId] = shopCategory.GetActiveProdcuts();
                    }

                    return Promise<Dictionary<string, List<ShopProduct>>>.Resolved(result);
                });
        }

        /// <summary>
        /// Charges the buyer, raises the local quantity and then reports the purchase to the
        /// server. The returned promise resolves with the same shopProduct instance and does not
        /// wait for the server.
        /// </summary>
        public static IPromise<ShopProduct> Buy(ShopProduct shopProduct, CURRENCY currency, int quantity = 1)
        {
            // Starts as a rejection. An IAP purchase leaves this value unchanged, so it fails with
            // this message and fires FailBuy.
            IPromise<bool> bought = Promise<bool>.Rejected(new Exception("IAP is not supported"));

            // Fired before payment, so an attempt is logged even when the payment fails.
            GameEvents.TryBuy(shopProduct.ProductId);

            if (currency == CURRENCY.IAP)
            {
            }
            else
            {
                // Charges the unit price times quantity in the chosen currency. For example, a
                // price of 50 and a quantity of 3 charges 150. The payment result itself is
                // discarded.
                bought = MoneyController.MockPayment(currency, shopProduct.GetPrice(currency) * quantity)
                    .Then(res =>
                    {
                        return true;
                    });
            }

            return bought.Then(succeeded =>
            {
                GameEvents.Bought(shopProduct.ProductId);

                // The local quantity rises immediately. The buy request below is not chained, so
                // its Reconciliation merges the server's products into the catalogue later.
                shopProduct.AddQuantity(quantity);

                if (currency == CURRENCY.IAP)
                {
                }
                else
                {
                    var sendParams = new JSONObject();
                    sendParams.Add("category_id", shopProduct.CategoryId);
                    sendParams.Add("product_id", shopProduct.ProductId);
                    sendParams.Add("quantity", quantity);
                    sendParams.Add("currency", currency.ToString().ToLower());

                    DataLoader.GetList<ShopProduct>("/shop/product/buy", "products", sendParams)
                        .Then(Reconciliation);
                }

                return Promise<ShopProduct>.Resolved(shopProduct);
            })
            .Catch(err =>
            {
                // Catches failures from the payment and from the success handler. Failures of the
                // detached server request do not reach this handler.
                GameEvents.FailBuy(shopProduct.ProductId, err.Message);
                return Promise<ShopProduct>.Rejected(err);
            });
        }

        /// <summary>
        /// Same payment path as Buy, but the server request is chained. The promise resolves with
        /// the server's product list only after Reconciliation has merged it, and the local
        /// quantity is not changed here.
        /// </summary>
        public static IPromise<List<ShopProduct>> BuyUnique(ShopProduct shopProduct,
            CURRENCY currency, int quantity = 1)
        {
            IPromise<bool> bought = Promise<bool>.Rejected(new Exception("IAP is not supported"));

            GameEvents.TryBuy(shopProduct.ProductId);

            if (currency == CURRENCY.IAP)
            {
			}
			else
			{
				bought = MoneyController.MockPayment(currency, shopProduct.GetPrice(currency) * quantity)
					.Then(res =>
					{
						return true;
					});
			}

			return bought.Then(succeeded =>
			{
				GameEvents.Bought(shopProduct.ProductId);

				var sendParams = new JSONObject();
				sendParams.Add("category_id", shopProduct.CategoryId);
				sendParams.Add("product_id", shopProduct.ProductId);
				sendParams.Add("quantity", quantity);
				sendParams.Add("currency", currency.ToString().ToLower());

				return DataLoader.GetList<ShopProduct>("/shop/product/buy", "products", sendParams,
						null, true, null, false, false, false, true, null)
					.Then(Reconciliation);
			})
				.Catch(err =>
				{
					GameEvents.FailBuy(shopProduct.ProductId, err.Message);
					return Promise<List<ShopProduct>>.Rejected(err);
				});
		}

        /// <summary>
        /// Merges each product returned by the server into the catalogue through AddProduct. The
        /// results of AddProduct are ignored, and the input list is passed on unchanged.
        /// </summary>
        private static IPromise<List<ShopProduct>> Reconciliation(List<ShopProduct> shopProducts)
        {
            return ShopSDK.GetCatalogue(false, false, true)
                .Then(shopCatalogue =>
                {
                    foreach (var shopProduct in shopProducts)
                    {
                        shopCatalogue.AddProduct(shopProduct);
                    }
                    return shopProducts;
                });
        }

        /// <summary>
        /// Marks an owned product as active after applying its category's MultiActivations rule,
        /// then sends the activation to the server without waiting for the reply.
        /// </summary>
        public static IPromise<ShopProduct> ActivateProduct(ShopProduct shopProduct)
        {
            // Thrown synchronously, so a direct caller gets an exception rather than a rejected
            // promise.
            if (shopProduct.Quantity < 1)
            {
                throw new Exception("Trying to activate a product that is not owned");
            }

            var sendParams = new JSONObject();
            sendParams.Add("category_id", shopProduct.CategoryId);
            sendParams.Add("product_id", shopProduct.ProductId);

			IPromise deactivated;
            // MultiActivations handling: 1 skips any check, 2 rejects when another product in the
            // category is already active, 3 switches the active ones off first, and any other
            // value is rejected.
            if (shopProduct.Category.MultiActivations == 1)
            {
                deactivated = Promise.Resolved();
            }
            else
            {
                deactivated = GetCategoryAllActivated(shopProduct.CategoryId)
                    .Then(activatedProducts =>
                    {
                        // With nothing active, the rule does not matter, so every code other than
                        // 1 resolves here.
                        if (activatedProducts.Count == 0)
                        {
                            return Promise.Resolved();
                        }

                        if (shopProduct.Category.MultiActivations == 2)
                        {
                            return Promise.Rejected(new Exception("Multi activations are not allowed"));
                        }
                        else if (shopProduct.Category.MultiActivations == 3)
                        {
                            foreach (var activeProduct in activatedProducts)
                            {
                                // Only the local flags are cleared. No request is sent for the
                                // products that are switched off.
                                activeProduct.Activated = false;
                            }
                            return Promise.Resolved();
                        }
                        else
                        {
                            return Promise.Rejected(new Exception("Your multi activation type is not common : " +
                                shopProduct.Category.MultiActivations));
                        }
                    });
            }

            // The product is only marked active, and the server asked to activate it, once the
            // deactivation step resolves, so a rejection above leaves both unchanged.
            return deactivated.Then(() =>
            {
				// Detached request: the server's copy is merged into the catalogue whenever it
				// arrives, after this method has already resolved.
				DataLoader.GetOne<ShopProduct>("/shop/product/activate", "product", sendParams)
					.Then(product =>
					{
						return ShopSDK.GetCatalogue(false, false, true)
							.Then(catalogue =>
							{
								return catalogue.AddProduct(product);
                            });
					});

                shopProduct.Activated = true;
                return Promise<ShopProduct>.Resolved(shopProduct);
            });
        }

        /// <summary>
        /// Consumes quantity units of an owned product. For example, owning 2 and using 3 throws,
        /// while using 2 leaves 0. The check throws synchronously rather than rejecting.
        /// </summary>
        public static IPromise<ShopProduct> UseProduct(ShopProduct shopProduct, int quantity = 1)
        {
            if (shopProduct.Quantity < quantity)
            {
                throw new Exception("Trying to consume more products than owned");
            }

            var sendParams = new JSONObject();
            sendParams.Add("category_id", shopProduct.CategoryId);
            sendParams.Add("product_id", shopProduct.ProductId);
            sendParams.Add("quantity", quantity);

			// Not chained to the result: the server's updated product is merged into the catalogue
			// later, while the local count drops immediately below.
			DataLoader.GetOne<ShopProduct>("/shop/product/use", "product", sendParams)
				.Then(product =>
				{
					return ShopSDK.GetCatalogue(false, false, true)
						.Then(catalogue =>
						{
							return catalogue.AddProduct(product);
						});
				});

			shopProduct.AddQuantity(-quantity);
            return Promise<ShopProduct>.Resolved(shopProduct);
        }

        /// <summary>
        /// Merges the given products into the current catalogue and resolves with the results of
        /// AddProduct.
        /// </summary>
        public static IPromise<List<ShopProduct>> UpdateProducts(List<ShopProduct> newProducts)
        {
            return GetCatalogue()
                .Then(shopCatalogue =>
                {
                    var resultPromises = new List<IPromise<ShopProduct>>();

                    foreach (var newProduct in newProducts)
                    {
                        resultPromises.Add(shopCatalogue.AddProduct(newProduct));
                    }

                    // Promise.All rejects if any AddProduct promise rejects; otherwise its results
                    // are collected into a list.
                    return Promise<ShopProduct>.All(resultPromises)
                        .Then(productList => productList.ToList());
                });
        }

        /// <summary>
        /// Applies the selected application's starting inventory to the catalogue and resolves with
        /// that catalogue.
        /// </summary>
        public static IPromise<ShopCatalogue> LoadStartingInventory()
        {
            return ApplicationController.GetSelectedApplication()
                .Then(application =>
                {
                    return ShopSDK.GetCatalogue(false, false, true)
                        .Then(shopCatalogue =>
                        {
                            // An application with no "shop" module config gets the catalogue back
                            // untouched.
                            if (!application.ModulesConfig.ContainsKey("shop"))
                            {
                                return Promise<ShopCatalogue>.Resolved(shopCatalogue);
                            }

                            // The cast expects starting_inventory to hold a product id string.
                            // That id is looked up in the "product_packs" category.
                            var productPackId = (string)application.ModulesConfig["shop"]["starting_inventory"];
                            return ShopController.GetProduct<ShopProductPack>("product_packs", productPackId)
                                .Then(productPack =>
                                {
                                    var setQuantityPromises = new List<IPromise<ShopProduct>>();

                                    foreach (var productRef in productPack.Content)
                                    {
                                        // Each entry in the pack's Content is passed to the
                                        // catalogue's SetProductQuantity.
                                        setQuantityPromises.Add(shopCatalogue.SetProductQuantity(productRef));
                                    }

                                    return Promise<ShopProduct>.All(setQuantityPromises)
                                        .Then(products =>
                                        {
                                            // Resolves only after every SetProductQuantity promise
                                            // has resolved. If any of them rejects, the whole load
                                            // is rejected.
                                            return shopCatalogue;
                                        });
                                });
                        });
                });
        }
    }
}
