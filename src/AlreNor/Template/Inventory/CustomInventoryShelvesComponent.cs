using AlreNor.Services.MetaGame.Shop;
using UnityEngine;

namespace AlreNor.Template.Inventory {
    /// <summary>
    /// Holds the inventory's shelves; its tiles call Refresh before they mark themselves selected.
    /// </summary>
    public class CustomInventoryShelvesComponent : MonoBehaviour {

        /// <summary>
        /// Unselects every tile below this object whose product is in the category.
        /// </summary>
        public void Refresh(ShopCategory category) {
            foreach (var tile in GetComponentsInChildren<CustomInventoryProductComponent>(true)) {
                if (tile.Product.CategoryId == category.CategoryId)
                    tile.UnSelect();
            }
        }
    }
}
