/*
 * Shows one owned or ownable product in the inventory, with its title, its quantity, and its
 * owned, selected and badge states. The icon swaps in for the placeholder once it loads. Clicking
 * the item refreshes the shelves for its category, marks it selected and asks the shop to activate
 * it. _clicked stays set until that activation resolves.
 */
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.Shop.Model;
using AlreNor.Services.MetaGame.Shop.Unity;
using AlreNor.Tools.Extensions;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Inventory {
    public class CustomInventoryProductComponent : ShopProductComponent {
        
        public TextMeshProUGUI ProductTitle;
        public Image ProductImage;
        public Image ProductPlaceHolder;
        public Image Overlay;
        public CustomInventoryShelvesComponent Master;
        public Image SelectedOverlay;
        public GameObject Badge;
        public TextMeshProUGUI Amount;
        
        private bool _clicked;

        public CustomInventoryProductComponent(ShopProduct product) : base(product) {}

        public override void Init(ShopProduct product) {
            base.Init(product);
            
            // Owned products hide the overlay. Products that are not owned keep it visible.
            if (product.IsOwned) {
                Overlay.gameObject.SetActive(false);
            }

            Amount.text = product.Quantity.ToString();

            if (product.Activated)
                SetSelected();

            // The badge is shown only for owned products in categories that allow multi-ownership.
            if (product.IsOwned && product.Category.MultiOwnership) {
                ShowBadge();
            }
            
            // The title shows the product id, not a display name.
            ProductTitle.text = Product.ProductId;
            
            // The placeholder stays visible until the sprite loads.
            Product.GetIcon().Then(sprite => {
                ProductPlaceHolder.gameObject.SetActive(false);
                ProductImage.gameObject.SetActive(true);
                return ProductImage.sprite = sprite;
            });
        }

        public void ShowBadge() {
            Badge.SetActive(true);
        }
        
        public void SetSelected() {
            Selected = true;
            SelectedOverlay.gameObject.SetActive(true);
        }

        /// <summary>
        /// Tracks selection only in the view. It is set by SetSelected and cleared by UnSelect.
        /// </summary>
        public bool Selected {
            get;
            private set;
        }

        public void UnSelect() {
            Selected = false;
            SelectedOverlay.gameObject.SetActive(false);
        }

        public void OnClick() {
            // The click goes on when the product is owned, when its category allows
            // multi-ownership, or when _clicked is already set. Otherwise it is ignored.
            if (!Product.IsOwned && !Product.Category.MultiOwnership && !_clicked)
                return;
            
            _clicked = true;
            // Master is refreshed for this category before SetSelected runs, so this item's
            // selection is applied after that refresh.
            Master.Refresh(Product.Category);
            SetSelected();
            // _clicked is cleared only when activation resolves. If activation fails, it stays
            // true.
            ShopController.ActivateProduct(Product).Then(catalog => { _clicked = false; });
        }
    }
}
