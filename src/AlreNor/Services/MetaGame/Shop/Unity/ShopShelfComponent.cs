using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop.Unity
{
    /// <summary>
    /// Subclasses supply the products; this base clears the container and fills it with one prefab
    /// instance per product.
    /// </summary>
    public abstract class ShopShelfComponent : MonoBehaviour
    {
        public GameObject ProductsContainer;
        public GameObject ProductPrefab;

        public void Init()
        {
            foreach (GameObject child in ProductsContainer.GetChildren())
                Destroy(child);

            GetProducts().Then(products =>
            {
                foreach (ShopProduct product in products)
                    Instantiate(ProductPrefab, ProductsContainer.transform).GetComponent<ShopProductComponent>().Init(product);
            });
        }

        protected abstract IPromise<List<ShopProduct>> GetProducts();
    }
}
