/*
 * Holds the shop catalogue in memory as categories of products. It builds them from JSON and
 * writes them back both to a cache entry and to a file on the device. ShopCatalogue maps keys to
 * ShopCategory objects, and each category rebuilds its product dictionary from a JSON array,
 * creating a ShopProductPack for the "product_packs" category and a ShopProduct for any other.
 * Incoming categories and products are merged into what is already held: Update and AddProduct
 * report whether anything changed, and AddCategory and AddProduct save only when something did,
 * while the two quantity methods save every time. Completeness flows upward, because after Init
 * the catalogue is complete only when each category it holds is complete.
 */
using AlreNor.Libs.JSON;
using System;
using System.Collections.Generic;
using RSG;
using System.Linq;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.MetaGame.Shop.Model;
using AlreNor.Tools.Extensions;
using UnityEngine;
using AlreNor.Tools.Unity;

namespace AlreNor.Services.MetaGame.Shop
{
    public class ShopCatalogue : JSONBasedClass
    {
        /// <summary>
        /// Save picks one of these two cache keys from its isAdmin flag, while the device file path
        /// below is the same for both.
        /// </summary>
        public const string ADMIN_CACHE_KEY = "SHOP_ADMIN_CATALOGUE";
        public const string CACHE_KEY = "SHOP_CATALOGUE";
        public const string FILE_PATH = "shop_catalogue.json";

        #region Properties
        /// <summary>
        /// Init keys entries by the JSON key and AddCategory keys them by CategoryId, but ToJSON
        /// writes them under CategoryId. A round trip through ToJSON and Init therefore reproduces
        /// the keys only when the two agree.
        /// </summary>
        public Dictionary<string, ShopCategory> Catalogue { get; private set; }

        /// <summary>
        /// Set by Init to true only when every held category is complete. An empty catalogue counts
        /// as complete, because the AND starts from true.
        /// </summary>
        public bool IsComplete { get; private set; } = false;
        /// <summary>
        /// Set by Init when at least one category arrived as an empty array and was left out of the
        /// catalogue.
        /// </summary>
        public bool SkippedEmptyCategories { get; private set; } = false;
        #endregion

        #region Constructor
        public ShopCatalogue()
        {
            Catalogue = new Dictionary<string, ShopCategory>();
            IsComplete = false;
        }

        public ShopCatalogue(JSONObject json) : this()
        {
            Init(json);
        }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Merges into the existing categories rather than clearing Catalogue, so categories absent
        /// from json stay as they were. A null json changes nothing, not even
        /// SkippedEmptyCategories.
        /// </summary>
        public override void Init(JSONObject json)
        {
            if(json == null)
            {
                return;
            }
            SkippedEmptyCategories = false;

            foreach(string categoryKey in json.Keys)
            {
                // An empty product array carries no category metadata, because InitWithProducts
                // reads that from the first product. Such a key is therefore only flagged and
                // creates no entry.
                if (json[categoryKey].IsArray && json[categoryKey].AsArray.Count == 0)
                {
                    SkippedEmptyCategories = true;
                    continue;
                }
                if (!Catalogue.ContainsKey(categoryKey))
                {
                    Catalogue[categoryKey] = new ShopCategory();
                }
                // An array holds products that each embed their category, while an object is a
                // full category JSON.
                if (json[categoryKey].IsArray)
                {
                    Catalogue[categoryKey].InitWithProducts(json[categoryKey].AsArray);
                }
                else if (json[categoryKey].IsObject)
                {
                    Catalogue[categoryKey].Init(json[categoryKey].AsObject);
                }
                else
                {
                    Debug.Log($"Catalogue data is misformatted");
                }
            }
            // Recomputed over all categories, including ones kept from earlier loads. Example:
            // categories with IsComplete true, true and false give false.
            IsComplete = true;
            foreach (ShopCategory category in Catalogue.Values)
            {
                IsComplete = IsComplete && category.IsComplete;
            }
        }

        /// <summary>
        /// Overrides both flags directly without looking at the categories, so the result can
        /// differ from the per-category state.
        /// </summary>
        public void SetToComplete(bool isComplete = true, bool skippedEmptyCategories = false)
        {
            IsComplete = isComplete;
            SkippedEmptyCategories = skippedEmptyCategories;
        }

        /// <summary>
        /// Save the current catalogue into the cache and file on the device
        /// </summary>
        public void Save(bool isAdmin = false)
        {
            string index = isAdmin ? ADMIN_CACHE_KEY : CACHE_KEY;
            DataCache.CacheOne(index, this, -1, TIME_UNIT.Milliseconds, false);

            // The file gets the same ToJSON output whichever cache key was used, so each later
            // save, admin or regular, overwrites it.
            StreamingAssets.SaveObject(FILE_PATH, ToJSON());
        }

        /// <summary>
        /// Add the category to the catalogue
        /// </summary>
        public void AddCategory(ShopCategory shopCategory, bool isAdmin = false)
        {
            bool shouldSave;
            // A new CategoryId is inserted as it is and always triggers a save. A known one is
            // merged property by property, and the save waits on Update reporting a change.
            if (!Catalogue.ContainsKey(shopCategory.CategoryId))
            {
                // We added a category so catalogue is now incomplete
                IsComplete = false;
                shouldSave = true;

                Catalogue[shopCategory.CategoryId] = shopCategory;
            }
            else
            {
                shouldSave = Catalogue[shopCategory.CategoryId].Update(shopCategory);
            }

            if (shouldSave)
            {
                Save(isAdmin);
            }
        }

        /// <summary>
        /// Add the product to the catalogue
        /// </summary>
        public IPromise<ShopProduct> AddProduct(ShopProduct shopProduct, bool isAdmin = false)
        {
            // The category is looked up through ShopSDK rather than in Catalogue, and the returned
            // promise yields the product only after that lookup resolves.
            return ShopSDK.GetCategory(shopProduct.CategoryId, isAdmin, null, null)
                .Then(category =>
                {
                    bool wasModified = category.AddProduct(shopProduct);
                    if (wasModified)
                    {
                        // Save the catalogue
                        Save(isAdmin);
                    }
                    // Read back from the category instead of returning shopProduct, because when
                    // the id already exists the stored product is updated in place and stays the
                    // instance kept.
                    return category.Products[shopProduct.ProductId];
                });
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();

            // A category with a null CategoryId cannot become a JSON key, so it is logged and left
            // out. If two categories share an id, only the later one remains in the output.
            foreach (ShopCategory shopCategory in Catalogue.Values)
            {
                if (shopCategory.CategoryId == null)
                {
                    Debug.Log(shopCategory.ToJSON());
                    continue;
                }
                json[shopCategory.CategoryId] = shopCategory.ToJSON();
            }
            return json;
        }

        public IPromise<ShopProduct> SetProductQuantity(ShopProductRef productRef)
        {
            // Saves under the regular cache key once the product resolves, whether or not the
            // quantity actually changed.
            return productRef.GetShopProduct()
                .Then(shopProduct =>
                {
                    shopProduct.SetQuantity(productRef.Quantity);
                    Save();
                    return shopProduct;
                });
        }

        public IPromise<ShopProduct> AddProductQuantity(ShopProductRef productRef)
        {
            // Follows the same flow as SetProductQuantity, but adds productRef.Quantity to the
            // current amount instead of replacing it.
            return productRef.GetShopProduct()
                .Then(shopProduct =>
                {
                    shopProduct.AddQuantity(productRef.Quantity);
                    Save();
                    return shopProduct;
                });
        }
        #endregion
    }

    /// <summary>
    /// Holds the metadata and rule flags of one category together with its products, which are
    /// keyed by product id and rebuilt from JSON by Init.
    /// </summary>
    public class ShopCategory : JSONBasedClass
    {


        #region Properties
        public string CategoryId { get; private set; }
        public string IconURL { get; private set; }
        public string NameLocale { get; private set; }
        public string Name { get; private set; }

        public Dictionary<string, ShopProduct> Products { get; private set; }

        /// <summary>
        /// If true, means that the products of the category have been loaded.
        /// </summary>
        public bool IsComplete { get; private set; } = false;

        /// <summary>
        /// The current status of the products
        /// </summary>
        public List<ShopProduct.LEVELS> CompleteLevels { get; private set; }

        /// <summary>
        /// Replaced only when the incoming JSON has a "fields" array; otherwise the previous list
        /// is kept.
        /// </summary>
        public List<Field> Fields { get; private set; }

        public bool HasAssets { get; private set; } = false;
        public bool Buyable { get; private set; } = false;
        public bool Consommable { get; private set; } = false;
        public bool Activable { get; private set; } = false;
        public int MultiActivations { get; private set; } = 0;
        public bool MultiOwnership { get; private set; } = false;
        public bool Stacked { get; private set; } = false;
        public bool IsCustomizable { get; private set; } = false;
        public bool InChest { get; private set; } = false;

        #endregion

        #region Constructor
        public ShopCategory()
        {
            Products = new Dictionary<string, ShopProduct>();
            Fields = new List<Field>();
            CompleteLevels = new List<ShopProduct.LEVELS>();
        }

        public ShopCategory(JSONObject json) : this()
        {
            Init(json);
        }
        #endregion

        /// <summary>
        /// Rebuilds the category from a bare product array. It borrows the metadata embedded under
        /// "category" in the first product, attaches the whole array as that metadata's "products"
        /// and runs Init. An empty array leaves the category untouched.
        /// </summary>
        public void InitWithProducts(JSONArray productsArray)
        {
            if (productsArray.Count == 0)
            {
                return;
            }
            JSONObject product = productsArray[0].AsObject;
            // Only the first product's embedded category is read, so categories embedded in later
            // products are ignored.
            JSONObject categoryJSON = JSON.Parse(product["category"].ToString()) as JSONObject;
            // Init takes the category branch only if this metadata has "category_id"; without it
            // Init would hand the products straight back here, so such metadata is refused too.
            if (categoryJSON == null || categoryJSON["category_id"] == null)
            {
                Debug.Log("Failed to parse the category json");
                return;
            }
            categoryJSON["products"] = productsArray;
            Init(categoryJSON);
        }

        #region Virtual Methods
        /// <summary>
        /// Either delegates to InitWithProducts when only products are given, or reads every
        /// metadata field. Whenever the category branch runs, the product dictionary is emptied and
        /// rebuilt, so products missing from json are dropped.
        /// </summary>
        public override void Init(JSONObject json)
        {
            if(json == null)
            {
                return;
            }
            // Construct from a shop products array
            if(json["category_id"] == null && json["products"] != null)
            {
                InitWithProducts(json["products"].AsArray);
                return;
            }
            else
            {
                // Construct from a shop category JSON
                CategoryId  = json["category_id"];
                IconURL     = json["icon_url"];
                NameLocale  = json["name_locale"];
                Name        = json["name"];

                // Read from json here, but overwritten with true below whenever a "products" array
                // is present.
                IsComplete = json["is_complete"];

                HasAssets           = json["hasAssets"];
                Buyable             = json["buyable"];
                Consommable         = json["consommable"];
                Activable           = json["activable"];
                MultiActivations    = json["multiActivations"];
                MultiOwnership      = json["multiOwnership"];
                Stacked             = json["stacked"];
                IsCustomizable      = json["isCustomizable"];
                InChest             = json["inChest"];

                // A JSON without "fields" keeps the current Fields list instead of emptying it.
                JSONArray fieldsJSON = json["fields"].AsArray;
                if (fieldsJSON != null)
                {
                    Fields = fieldsJSON.ConvertIntoList<Field>();
                }

            }
            // Clearing first makes the JSON the only source of products. Dictionary.Add below
            // throws if two entries share a product_id.
            Products.Clear();
            JSONArray productsJSON = json["products"].AsArray;
            if (productsJSON != null)
            {
                for (int i = 0; i < productsJSON.Count; i++)
                {
                    JSONObject productJSON = productsJSON[i].AsObject;
                    // Entries that are not objects or that lack a product_id are skipped without
                    // logging.
                    if (productJSON == null || productJSON["product_id"].AsString == null)
                    {
                        continue;
                    }
                    string productID = productJSON["product_id"].AsString;
                    // Packs are recognised only by this fixed category id, so products in any
                    // other category become plain ShopProduct instances.
                    if (CategoryId == "product_packs")
                    {
                        Products.Add(productID, new ShopProductPack(productJSON, this));
                    }
                    else
                    {
                        Products.Add(productID, new ShopProduct(productJSON, this));
                    }
                }
                // A products array marks the category complete even when it is empty or every
                // entry in it was skipped.
                IsComplete = true;
            }
        }

        /// <summary>
        /// Writes the same keys that Init reads, so Init(ToJSON()) restores the metadata, products
        /// and fields. CompleteLevels is not written and does not survive the round trip.
        /// </summary>
        public override JSONObject ToJSON()
        {
            JSONArray productsArray = new JSONArray();
            foreach (ShopProduct shopProduct in Products.Values)
            {
                productsArray.Add(shopProduct.ToJSON());
            }


            JSONObject json =   new JSONObject
                                {
                                    {"category_id", CategoryId},
                                    {"icon_url", IconURL},
                                    {"name_locale", NameLocale},
                                    {"name", Name},
                                    {"products", productsArray },
                                    {"is_complete", IsComplete},
                                    {"hasAssets", HasAssets},
                                    { "buyable", Buyable },
                                    { "consommable", Consommable },
                                    { "activable", Activable },
                                    { "multiActivations", MultiActivations },
                                    { "multiOwnership", MultiOwnership },
                                    { "stacked", Stacked },
                                    { "isCustomizable", IsCustomizable },
                                    { "inChest", InChest },
                                    { "fields", Fields.ConvertIntoJSONArray<ShopCategory.Field>() }
                                };

            return json;
        }

        /// <summary>
        /// Copies each listed property from category when the new value is non-null and differs by
        /// Equals, then merges the products. Bool and int values are never null, so an incoming
        /// false overwrites a current true and counts as a change. Fields is a List compared by
        /// reference, so any other list instance counts as a change. IsComplete, CompleteLevels and
        /// existing products absent from category are left as they are.
        /// </summary>
        public bool Update(ShopCategory category)
        {
            bool wasModified = false;

            List<string> propertiesToUpdate = new List<string>{
            "CategoryId",
            "IconURL",
            "NameLocale",
            "Name",
            "HasAssets",
            "Buyable",
            "Consommable",
            "Activable",
            "MultiActivations",
            "MultiOwnership",
            "Stacked",
            "IsCustomizable",
            "InChest",
            "Fields"
            };

            foreach(string propertyName in propertiesToUpdate)
            {
                // Looked up by name on the runtime type; a name with no matching public property
                // is skipped.
                var currentProperty = GetType().GetProperty(propertyName);
                if (currentProperty == null)
                {
                    continue;
                }
                var currentValue = currentProperty.GetValue(this, null);
                var newValue = currentProperty.GetValue(category, null);

                if(newValue != null && !Equals(newValue, currentValue))
                {
                    wasModified = true;
                    currentProperty.SetValue(this, newValue, null);
                }
            }

            foreach(ShopProduct shopProduct in category.Products.Values)
            {
                // AddProduct sits on the left so that it runs for every product. With wasModified
                // first, || would stop calling it after the first change.
                wasModified = AddProduct(shopProduct) || wasModified;
            }

            return wasModified;
        }

        /// <summary>
        /// Keeps the existing instance for a known ProductId and lets its Update decide whether
        /// anything changed. An unknown id is stored and always reported as a change.
        /// </summary>
        public bool AddProduct(ShopProduct shopProduct)
        {
            bool wasModified;
            if (Products.ContainsKey(shopProduct.ProductId))
            {
                wasModified = Products[shopProduct.ProductId].Update(shopProduct);
            }
            else
            {
                wasModified = true;
                Products[shopProduct.ProductId] = shopProduct;
            }
            return wasModified;

        }

        /// <summary>
        /// Only clears the flag; the loaded products stay in place.
        /// </summary>
        public void SetToIncomplete()
        {
            IsComplete = false;
        }
        #endregion

        #region Level methods
        /// <summary>
        /// Add a category currentLevel in the history
        /// </summary>
        public void AddCompletedLevel(ShopProduct.LEVELS level)
        {
            // CompleteLevels behaves as a set, so adding the same level twice keeps a single
            // entry.
            if(!CompleteLevels.Contains(level))
            {
                CompleteLevels.Add(level);
            }
        }

        /// <summary>
        /// Check if this category has reached a specific currentLevel
        /// </summary>
        public bool IsLevelComplete(ShopProduct.LEVELS level)
        {
            return CompleteLevels.Contains(level);
        }
        #endregion

        /// <summary>
        /// Ignores pageIndexKey and returns CategoryId, which is null until Init has set it.
        /// </summary>
        public override string GetPageIndex(string pageIndexKey = "")
        {
            return CategoryId;
        }

        #region Manipulate Products
        /// <summary>
        /// Builds a new list on each call, holding the same product instances in dictionary order.
        /// </summary>
        public List<ShopProduct> GetActiveProdcuts()
        {
            List<ShopProduct> shopProducts = new List<ShopProduct>();
            foreach(ShopProduct shopProduct in Products.Values)
            {
                if(shopProduct.Activated)
                {
                    shopProducts.Add(shopProduct);
                }
            }
            return shopProducts;
        }

        /// <summary>
        /// Returns a new dictionary that shares the product instances, so a change made to a
        /// product through the result also changes it in Products.
        /// </summary>
        public Dictionary<string, ShopProduct> ExtractLevel(ShopProduct.LEVELS level)
        {
            Dictionary<string, ShopProduct> selectedProducts = new Dictionary<string, ShopProduct>();
            foreach(ShopProduct shopProduct in Products.Values)
            {
                if(shopProduct.Level == level)
                {
                    selectedProducts[shopProduct.ProductId] = shopProduct;
                }
            }
            return selectedProducts;
        }

        /// <summary>
        /// Queries the Tags of every product, so each product needs Tags set for this to succeed.
        /// </summary>
        public Dictionary<string, ShopProduct> ExtractTag(string tag)
        {
            Dictionary<string, ShopProduct> selectedProducts = new Dictionary<string, ShopProduct>();
            foreach (ShopProduct shopProduct in Products.Values)
            {
                if (shopProduct.Tags.Contains(tag))
                {
                    selectedProducts[shopProduct.ProductId] = shopProduct;
                }
            }
            return selectedProducts;
        }

        /// <summary>
        /// A product with several tags appears under each of them, and a product with no tags
        /// appears nowhere. Example: tags "new" and "sale" put the product in both groups.
        /// </summary>
        public Dictionary<string, Dictionary<string, ShopProduct>> GroupByTag()
        {
            Dictionary<string, Dictionary<string, ShopProduct>> selectedProducts = new Dictionary<string, Dictionary<string, ShopProduct>>();
            foreach (ShopProduct shopProduct in Products.Values)
            {
                foreach (string tag in shopProduct.Tags)
                {
                    if(!selectedProducts.ContainsKey(tag))
                    {
                        selectedProducts[tag] = new Dictionary<string, ShopProduct>();
                    }
                    selectedProducts[tag][shopProduct.ProductId] = shopProduct;
                }
            }
            return selectedProducts;
        }


        /// <summary>
        /// Sorts a copy of the products using ShopProduct's own comparison, leaving the Products
        /// dictionary unchanged.
        /// </summary>
        public List<ShopProduct> GetOrderedProducts()
        {
            List<ShopProduct> products = Products.Values.ToList();
            products.Sort();
            return products;
        }
        #endregion

        #region Category.Field
        /// <summary>
        /// Describes one named field of a category, with its type carried in JSON as a one-letter
        /// code.
        /// </summary>
        public class Field : JSONBasedClass
        {
            public enum TYPE
            {
                STRING,
                NUMBER,
                BOOLEAN,
                LIST,
                MAP,
                FILE
            };

            public TYPE Type { get; private set; }
            public string Name { get; private set; }

            public Field()
            {

            }

            public Field(JSONObject json)
            {
                Init(json);
            }

            public override void Init(JSONObject json)
            {
                // A code outside the six cases leaves Type unchanged, which for a new Field is
                // STRING, the first enum value. A code of "X" therefore reads as STRING and is
                // written back as "S".
                string typeString = json["type"];
                switch (typeString)
                {
                    case "S":
                        Type = TYPE.STRING;
                        break;
                    case "N":
                        Type = TYPE.NUMBER;
                        break;
                    case "B":
                        Type = TYPE.BOOLEAN;
                        break;
                    case "L":
                        Type = TYPE.LIST;
                        break;
                    case "M":
                        Type = TYPE.MAP;
                        break;
                    case "F":
                        Type = TYPE.FILE;
                        break;
                }
                Name = json["name"];
            }

            /// <summary>
            /// Reverses Init's mapping, so a "N" read in is written back as "N".
            /// </summary>
            public override JSONObject ToJSON()
            {
                JSONObject json = new JSONObject();
                json["name"] = Name;
                switch (Type)
                {
                    case TYPE.STRING:
                        json["type"] = "S";
                        break;
                    case TYPE.NUMBER:
                        json["type"] = "N";
                        break;
                    case TYPE.BOOLEAN:
                        json["type"] = "B";
                        break;
                    case TYPE.LIST:
                        json["type"] = "L";
                        break;
                    case TYPE.MAP:
                        json["type"] = "M";
                        break;
                    case TYPE.FILE:
                        json["type"] = "F";
                        break;
                }
                return json;
            }
        }
        #endregion
    }

}
