using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;

namespace AlreNor.Services.MetaGame.Shop
{
	/// <summary>
	/// Products are read from and written to JSON. They sort by category, then level, then order,
	/// then product ID.
	/// </summary>
	[System.Serializable]
	public class ShopProduct : JSONBasedClass, System.ICloneable, IComparable<ShopProduct>
	{
		public enum LEVELS
		{
			SILVER,
			GOLD,
			EPIC,
			LEGENDARY
		}

		/// <summary>
		/// Released defaults to true and the assets start empty. The lists start empty too, so Init
		/// can clear and refill them in place.
		/// </summary>
		public ShopProduct()
		{
			Prices = new ShopProductPrices();
			Assets = new Dictionary<string, ShopProductAsset>();
			AchievementIds = new List<string>();
			Released = true;
			Tags = new List<string>();
			CategoryFields = new JSONObject();
			CustomData = new JSONObject();
		}

		public ShopProduct(JSONObject json, ShopCategory category = null) : this()
		{
			Init(json, category);
		}

		public string CategoryId { get; private set; }

		/// <summary>
		/// The product category
		/// </summary>
		public ShopCategory Category { get; private set; }

		/// <summary>
		/// The product ID
		/// </summary>
		public string ProductId { get; private set; }

		/// <summary>
		/// The product level
		/// </summary>
		public LEVELS Level { get; private set; }

		/// <summary>
		/// The icon of the product
		/// </summary>
		public string IconURL { get; private set; }

		/// <summary>
		/// The name of the product in the English
		/// </summary>
		public string NameLocale { get; private set; }

		/// <summary>
		/// The name of the product in the defined locale language
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The product prices (e.g. [Gold(900), Event Point(20)]
		/// </summary>
		public ShopProductPrices Prices { get; private set; }

		/// <summary>
		/// The level of the promotion (used to compute the start price) (0 to 5)
		/// </summary>
		public int Promotion { get; private set; }

		/// <summary>
		/// The assets
		/// </summary>
		public Dictionary<string, ShopProductAsset> Assets { get; private set; }

		public List<string> AchievementIds { get; private set; }

		public JSONObject CategoryFields { get; private set; }

		public JSONObject CustomData { get; private set; }

		//NotBuyable, NotInChest and Released cannot be replaced with a single variable because the SDK has to reconstitute this object exactly like the JSON, otherwise we could lost fields
		public bool NotBuyable { get; private set; }

		public bool NotInChest { get; private set; }

		public bool Released { get; private set; }

		public int Order { get; private set; }

		public List<string> Tags { get; private set; }

		public int Quantity { get; private set; }

		public bool Activated { get; set; }

		public bool IsOwned
		{
			get { return Quantity > 0; }
		}

		public override void Init(JSONObject json)
		{
			Init(json, null);
		}

		/// <summary>
		/// A null category keeps the current one, and a null json keeps the defaults. Both are
		/// needed for Clone and for the base-class Init.
		/// </summary>
		public virtual void Init(JSONObject json, ShopCategory category)
		{
			if (category != null)
			{
				Category = category;
			}

			if (json == null)
			{
				return;
			}

			CategoryId = json["category_id"].AsString;
			ProductId = json["product_id"].AsString;
			Level = (LEVELS)json["level"].AsInt;
			Promotion = json["promotion"].AsInt;
			IconURL = json["icon_url"].AsString;
			NameLocale = json["name_locale"].AsString;
			Name = json["name"].AsString;
			// Assets are replaced only when the key is present, so calling Init again without
			// "assets" keeps the earlier dictionary.
			if (json.Has("assets"))
			{
				Assets = json["assets"].AsObject.ConvertIntoDictionary<ShopProductAsset>();
			}

			Prices = new ShopProductPrices(json["prices"].AsObject);
			Quantity = json["quantity"].AsInt;
			Activated = json["activated"].AsBool;
			NotBuyable = json["notBuyable"].AsBool;
			NotInChest = json["notInChest"].AsBool;
			Released = json["released"].AsBool;
			Order = json["order"].AsInt;
			CustomData = json["custom"].AsObject;

			// Tags and AchievementIds are cleared and refilled only when an array is present.
			// Otherwise the earlier values stay.
			if (json["tags"] != null && json["tags"].AsArray != null)
			{
				JSONArray tags = json["tags"].AsArray;
				Tags.Clear();
				for (int i = 0; i < tags.Count; i++)
				{
					Tags.Add(tags[i].AsString);
				}
			}
			
			if (json["achievement_ids"] != null && json["achievement_ids"].AsArray != null)
			{
				JSONArray achievementIds = json["achievement_ids"].AsArray;
				AchievementIds.Clear();
				for (int i = 0; i < achievementIds.Count; i++)
				{
					AchievementIds.Add(achievementIds[i].AsString);
				}
			}

			// CategoryFields can only be rebuilt once the category is known. It copies the raw
			// json value for each field name that the category declares. If Category is already
			// set, this runs at once.
			GetCategory(json["category"].AsObject).Then((newCategory) =>
			{
				CategoryFields = new JSONObject();

				foreach (ShopCategory.Field field in Category.Fields)
				{
					CategoryFields[field.Name] = json[field.Name];
				}
			});
		}

		public override JSONObject ToJSON()
		{
			JSONArray tagsArray = new JSONArray();
			foreach (string tag in Tags)
			{
				tagsArray.Add(tag);
			}
			JSONArray achievementIdsArray = new JSONArray();
			foreach (string achievementId in AchievementIds)
			{
				achievementIdsArray.Add(achievementId);
			}
			// "sku" repeats ProductId, so the JSON carries both keys with the same value.
			JSONObject product = new JSONObject
			{
				{ "category_id", CategoryId },
				{ "product_id", ProductId },
				{ "level", (int)Level },
				{ "promotion", Promotion },
				{ "icon_url", IconURL },
				{ "name_locale", NameLocale },
				{ "name", Name },
				{ "assets", Assets.ConvertToJSON() },
				{ "prices", Prices.ToJSON() },
				{ "quantity", Quantity },
				{ "activated", Activated },
				{ "notBuyable", NotBuyable },
				{ "notInChest", NotInChest },
				{ "released", Released },
				{ "order", Order },
				{ "tags", tagsArray },
				{ "custom", CustomData },
				{ "sku", ProductId },
				{ "achievement_ids", achievementIdsArray }
			};

			// Category fields are written after the fixed keys, so a field sharing a fixed key's
			// name overwrites it. Null entries are skipped.
			foreach (string key in CategoryFields.Keys)
			{
				if (CategoryFields[key] != null)
				{
					product[key] = CategoryFields[key];
				}
			}

			return product;
		}

		/// <summary>
		/// The page index ignores Order. For example, CategoryId "hats", Level GOLD and ProductId
		/// "crown" give "hats_GOLD_crown".
		/// </summary>
		public override string GetPageIndex(string pageIndexKey = "")
		{
			return CategoryLevelProductId;
		}

		/// <summary>
		/// Returns a promise refering the category.
		/// If the category has been initialized previously, the promise will be instantly resolved.
		/// </summary>
		/// <returns>A promise holding the category</returns>
		public IPromise<ShopCategory> GetCategory(JSONObject fallbackJSON = null)
		{
			bool isAdmin = false;
			// Only a missing Category goes to ShopSDK. The resolved category is then stored, so
			// later calls resolve at once.
			IPromise<ShopCategory> promise = Category == null ? ShopSDK.GetCategory(CategoryId, isAdmin, fallbackJSON, this) : Promise<ShopCategory>.Resolved(Category);

			return promise.Then<ShopCategory>((newCategory) =>
			{
				Category = newCategory;
				return Category;
			});
		}

		/// <summary>
		/// Returns a promise refering the product icon.
		/// 
		/// If the product icon can not be loaded, the promise will be rejected.
		/// </summary>
		/// <returns>A promise holding the icon</returns>
		public IPromise<Sprite> GetIcon()
		{
			// Only null is rejected. An empty URL is still passed to Media.
			if (IconURL == null)
			{
				return Promise<Sprite>.Rejected(
					new AlreNorError(ERROR_STATUS.NETWORK_ERROR, "No icon url was found.")
				);
			}

			return Media.GetSprite(IconURL, false);
		}

		/// <summary>
		/// Adds an asset to the current product
		/// </summary>
		/// <param name="key"></param>
		/// <param name="shopProductAsset"></param>
		/// <returns>Whether the asset has been added or not (if the key already exist)</returns>
		public bool AddAsset(string key, ShopProductAsset shopProductAsset)
		{
			// An existing key is never overwritten. To replace an asset, call RemoveAsset first.
			if (Assets.ContainsKey(key))
			{
				return false;
			}

			Assets.Add(key, shopProductAsset);
			return true;
		}

		/// <summary>
		/// Removes an asset from the current product
		/// </summary>
		/// <param name="key"></param>
		/// <returns>True, if the asset has been removed (if the key exists)</returns>
		public bool RemoveAsset(string key)
		{
			if (!Assets.ContainsKey(key))
			{
				return false;
			}

			Assets.Remove(key);
			return true;
		}

		public ShopProductAsset GetAsset(string key)
		{
			if (Assets.ContainsKey(key))
			{
				return Assets[key];
			}

			return null;
		}

		/// <summary>
		/// This returns the live dictionary, so edits to it change this product's prices.
		/// </summary>
		public Dictionary<CURRENCY, ShopProductPrice> GetPrices()
		{
			return Prices.Prices;
		}

		public int GetPrice(CURRENCY currency)
		{
			return Prices.GetPrice(currency);
		}

		/// <summary>
		/// Resolves with the first matching threshold and rejects when there is none.
		/// </summary>
		public IPromise<AchievementThreshold> GetAchievementThreshold(bool isAdmin = false)
		{
			return GetAchievementThresholds(isAdmin).Then<AchievementThreshold>(thresholds => {
				if (thresholds.Count > 0)
				{
					return Promise<AchievementThreshold>.Resolved(thresholds[0]); 
				}
				else
				{
					return Promise<AchievementThreshold>.Rejected(new System.Exception("This shop product is not linked to any achievement"));
				}
			});
		}

		/// <summary>
		/// Achievement IDs missing from the catalogue are skipped. A threshold counts only if its
		/// prize points back at this product's category and product ID.
		/// </summary>
		public IPromise<List<AchievementThreshold>> GetAchievementThresholds(bool isAdmin = false)
		{
			return AchievementsSDK.GetAll(isAdmin, false).Then(achievementsCatalogue => {
				List<AchievementThreshold> thresholdsList = new List<AchievementThreshold>();
				foreach(string achievementId in AchievementIds)
				{
					if (!achievementsCatalogue.Achievements.ContainsKey(achievementId))
					{
						continue;
					}

					Achievement achievement = achievementsCatalogue.Achievements[achievementId];
					foreach (AchievementThreshold threshold in achievement.Thresholds)
					{
						if (threshold.Prize != null && threshold.Prize.CategoryId == CategoryId && threshold.Prize.ProductId == ProductId)
						{
							thresholdsList.Add(threshold);
						}
					}
				}
				return thresholdsList;
			});
		}

		/// <summary>
		/// The ref reads only a subset of the full JSON (category, product, quantity, icon,
		/// name_locale).
		/// </summary>
		public Model.ShopProductRef GetProductRef()
		{
			return new Model.ShopProductRef(this.ToJSON());
		}

		/// <summary>
		/// Add the provided quantity to the current inventoryQuantity (default:1 if truly owned).
		/// </summary>
		/// <param name="quantity"></param>
		/// <returns>The new global quantity. Can be a negative value.
		/// If the returned value is negative, you should try to remove the product ownership again (e.g. by setting the quantity to 0)
		/// </returns>
		public int AddQuantity(int quantity)
		{
			Quantity += quantity;

			return Quantity;
		}

		public int SetQuantity(int quantity)
		{
			Quantity = quantity;

			return Quantity;
		}

		/// <summary>
		/// The copy goes through a JSON round trip. Category is passed along, so the clone shares
		/// the same category instance.
		/// </summary>
		public virtual object Clone()
		{
			return new ShopProduct(ToJSON(), Category);
		}

		/// <summary>
		/// Updates the current shopProduct using the values from the provided one.
		/// 
		/// The values which will be retained are:
		/// - category
		/// - product ID
		/// - level
		/// - promotion
		/// - icon URL
		/// - name locale
		/// - name
		/// - assets
		/// - prices
		/// - quantity
		/// - releases
		/// - fields (e.g. Price$, PriceDollar, Price_Order, etc.)
		/// - activated
		/// - inChests
		/// - buyable
		/// - custom data
		/// </summary>
		/// <param name="shopProduct">The shop product to update the current shop product with</param>
		/// <returns>True if any value of the current shop product has been replaced, false otherwise</returns>
		public virtual bool Update(ShopProduct shopProduct)
		{
			bool change = false;
			List<string> parameters = new List<string>()
			{
				"CategoryId",
				"ProductId",
				"Level",
				"Promotion",
				"IconURL",
				"NameLocale",
				"Name",
				"Assets",
				"Prices",
				"Quantity",
				"Activated",
				"NotBuyable",
				"NotInChest",
				"Released",
				"CategoryFields",
				"CustomData"
			};

			foreach (string parameter in parameters)
			{
				var propInfo = typeof(ShopProduct).GetProperty(parameter);

				if (propInfo == null)
				{
					continue;
				}

				var newPropValue = propInfo.GetValue(shopProduct, null);
				var previousPropValue = propInfo.GetValue(this, null);

				if (newPropValue == null || Equals(newPropValue, previousPropValue))
				{
					continue;
				}

				change = true;

				propInfo.SetValue(this, newPropValue, null);
			}

			return change;
		}

		/// <summary>
		/// The comparison is ordinal on the combined key, so Level sorts by name (EPIC, GOLD,
		/// LEGENDARY, SILVER) and Order sorts as text ("_10_" before "_9_"). A null argument
		/// throws.
		/// </summary>
		public int CompareTo(ShopProduct shopProduct)
		{
			return String.Compare(CategoryLevelOrderProductId, shopProduct.CategoryLevelOrderProductId, StringComparison.Ordinal);
		}

		public string CategoryProductId { get { return CategoryId + "_" + ProductId; } }

		public string CategoryLevelProductId { get { return CategoryId + "_" + Level + "_" + ProductId; } }

		public string CategoryLevelOrderProductId { get { return CategoryId + "_" + Level + "_" + Order + "_" + ProductId; } }
	}
}
