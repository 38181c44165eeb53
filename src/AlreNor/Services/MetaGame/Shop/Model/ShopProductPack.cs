/*
 * Extends the shop product with Content, a list of product references read from and written to the
 * "content" JSON key. Init and ToJSON each run the base version first and then handle that key, so
 * Clone, which rebuilds from ToJSON, carries the content over as well. Update adds Content to the
 * base merge.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop.Model;
using AlreNor.Tools.Extensions;
using System.Collections.Generic;

namespace AlreNor.Services.MetaGame.Shop.Model
{
	/// <summary>
	/// Pack products are considering their content as a product's asset.
	/// That means a pack product can contain any number of ShopProduct, but only one category can be specified.
	/// </summary>
	public class ShopProductPack : ShopProduct
	{
		public ShopProductPack() : base()
		{
			// The JSON constructor skips this line, but the base constructor calls the overriding
			// Init, which fills Content.
			Content = new List<ShopProductRef>();
		}

		public ShopProductPack(JSONObject json, ShopCategory category) : base(json, category)
		{
		}

		public List<ShopProductRef> Content { get; private set; }

		public override void Init(JSONObject json, ShopCategory category)
		{
			base.Init(json, category);

			// base.Init returns early on null, and the empty object keeps the "content" lookup
			// below from indexing null.
			if (json == null)
			{
				json = new JSONObject();
			}
			JSONArray contentArray = json["content"].AsArray;
			Content = contentArray.ConvertIntoList<ShopProductRef>();
		}

		public override JSONObject ToJSON()
		{
			JSONObject json = base.ToJSON();

			json["content"] = Content.ConvertIntoJSONArray<ShopProductRef>();

			return json;
		}

		public override object Clone()
		{
			return new ShopProductPack(ToJSON(), Category);
		}

		public override bool Update(ShopProduct shopProduct)
		{
			bool change = base.Update(shopProduct);
			// The cast throws InvalidCastException unless the argument is a pack.
			var pack = (ShopProductPack)shopProduct;

			List<string> parameters = new List<string>()
			{
				"Content"
			};

			foreach (string parameter in parameters)
			{
				var propInfo = pack.GetType().GetProperty(parameter);

				if (propInfo == null)
				{
					continue;
				}

				var newPropValue = propInfo.GetValue(shopProduct, null);
				var previousPropValue = propInfo.GetValue(this, null);

				// Here == on object compares references, so a different list with equal entries
				// still counts as a change. After SetValue, both packs share one list.
				if (newPropValue == null || newPropValue == previousPropValue)
				{
					continue;
				}

				change = true;

				propInfo.SetValue(this, newPropValue, null);
			}

			return change;
		}
	}
}
