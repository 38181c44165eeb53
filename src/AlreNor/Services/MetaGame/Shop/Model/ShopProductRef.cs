/*
 * Holds a light reference to a shop product: its category and product ids, a quantity, an icon URL
 * and a name. Init and ToJSON use the same five keys, so a reference survives a JSON round trip.
 * GetShopProduct resolves it to the full product through ShopController.
 */
using AlreNor.Libs.JSON;
using RSG;

namespace AlreNor.Services.MetaGame.Shop.Model
{
	/// <summary>
	/// Lightweight version of ShopProduct.
	/// Use to create prefab like bundle, pack, crate etc... containing multiple product (ShopProduct or ShopProductPrefab)
	/// </summary>
	public class ShopProductRef : JSONBasedClass
	{
		public ShopProductRef()
		{
		}

		public ShopProductRef(JSONObject json) : this()
		{
			Init(json);
		}

		public string CategoryId { get; set; }
		public string ProductId { get; set; }
		public int Quantity { get; set; }
		public string IconUrl { get; private set; }
		public string Name { get; private set; }

		public override void Init(JSONObject json)
		{
			CategoryId = json["category_id"];
			ProductId = json["product_id"];
			Quantity = json["quantity"];
			IconUrl = json["icon_url"];
			// Name reads "name_locale", which is the key ShopProduct writes for NameLocale. So
			// GetProductRef copies that value and not "name".
			Name = json["name_locale"];
		}

		public override JSONObject ToJSON()
		{
			var json = new JSONObject
			{
				{ "category_id", CategoryId },
				{ "product_id", ProductId },
				{ "quantity", Quantity },
				{ "icon_url", IconUrl },
				{ "name_locale", Name }
			};
			return json;
		}


		public IPromise<ShopProduct> GetShopProduct()
		{
			return ShopController.GetProduct(CategoryId, ProductId);
		}
	}
}
