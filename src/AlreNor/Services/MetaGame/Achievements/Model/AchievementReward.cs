/*
 * Carries the products and user profile that an achievement reward grants. It is filled either
 * directly through the two-argument constructor or from JSON through Init. ToJSON writes the same
 * "products" and "profile" keys back, so a serialized reward can be read in again. The
 * achievements controller receives it from the claim endpoint and also builds one locally from
 * prizes.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.Shop.Model;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    /// <summary>
    /// the achievement reward is used to both send to a server but can too be used to give a reward to a user. 
    /// </summary>
    public class AchievementReward : JSONBasedClass
    {
        /// <summary>
        /// Leaves Products and User null until Init runs.
        /// </summary>
        public AchievementReward(){}
        
        public AchievementReward(List<ShopProduct> products, SelfUser user)
        {
            Products = products;
            User = user;
        }
        
        public List<ShopProduct> Products { get; private set; }
        public SelfUser User { get; private set; }
        
        public override void Init(JSONObject json)
        {
            Products = json["products"].AsArray.ConvertIntoList<ShopProduct>();
            User = json["profile"].AsObject.ConvertInto<SelfUser>();
        }

        /// <summary>
        /// Adds products to the array in list order.
        /// </summary>
        public override JSONObject ToJSON()
        {
            var productsArray = new JSONArray();
            foreach (ShopProduct product in Products)
            {
                productsArray.Add(product);
            }

            var json = new JSONObject
            {
                {"products", productsArray},
                {"profile", User}
            };

            return json;
        }
    }
}
