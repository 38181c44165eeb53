/*
 * Shelf for one shop category. It loads the category by CategoryId, shows its name when a label is
 * assigned, and supplies its products as a list.
 */
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.Shop.Model;
using AlreNor.Services.MetaGame.Shop.Unity;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Inventory {
    public class CustomInventoryShelfComponent : ShopShelfComponent {
        public string CategoryId;
        public Text CategoryNameView;

        public void Init(string categoryId) {
            // GetProducts reads CategoryId, so the id is assigned before the base Init is called.
            CategoryId = categoryId;
            Init();
        }

        protected override IPromise<List<ShopProduct>> GetProducts() {
            return ShopController.GetCategory(CategoryId).Then(category => {
                // The name label is optional, so a shelf without one still lists products.
                if (CategoryNameView != null)
                    CategoryNameView.text = category.Name;


                var outList = new List<ShopProduct>();

                // The list follows the order in which the category's product dictionary yields its
                // values.
                foreach (var product in category.Products.Values) {
                    outList.Add(product);
                }

                return Promise<List<ShopProduct>>.Resolved(outList);
            });
        }
    }
}
