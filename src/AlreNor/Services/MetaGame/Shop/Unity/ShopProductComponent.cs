using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop.Unity
{
    /// <summary>
    /// Base for views bound to one shop product; subclasses extend Init to refresh their display.
    /// </summary>
    public abstract class ShopProductComponent : MonoBehaviour
    {
        public ShopProductComponent(ShopProduct product)
        {
            Init(product);
        }

        public ShopProduct Product { get; private set; }

        public virtual void Init(ShopProduct product)
        {
            Product = product;
        }
    }
}
