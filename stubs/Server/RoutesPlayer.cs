// Backend stand-in: the player's routes (account, wallets, shop, achievements, social, promotion, liveops).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public partial class BackendServer
    {
        private void AddPlayerRoutes()
        {
            _routes["/public/user/create/anonymous"] = CreateAnonymous;
            _routes["/user/get/profile"] = c => new JsonObject { ["profile"] = Profile(c.Player) };
            _routes["/custom_user_data/get"] = GetUserData;
            _routes["/custom_user_data/send"] = SendUserData;
            foreach (var (path, currency) in new[] { ("premium_currency", "premium"), ("soft_currency", "soft"), ("coins", "coins") })
            {
                _routes["/" + path + "/earn"] = c => Transaction(c, currency, 1);
                _routes["/" + path + "/pay"] = c => Transaction(c, currency, -1);
            }
            _routes["/shop/catalogue/get"] = c => new JsonObject { ["catalogue"] = CatalogueView(c.App, c.Player) };
            _routes["/shop/product/buy"] = Buy;
            _routes["/shop/product/activate"] = Activate;
            _routes["/shop/product/use"] = Use;
            _routes["/achievements/get"] = c => new JsonObject { ["achievements"] = AchievementsView(c.App, c.Player) };
            _routes["/achievements/send"] = c => SendValues(c, new JsonObject { [c.S("key") ?? ""] = c.I("value") }, Bool(c.F["increment"]), false);
            _routes["/achievements/send/claim"] = c => SendValues(c, new JsonObject { [c.S("key") ?? ""] = c.I("value") }, Bool(c.F["increment"]), true);
            _routes["/achievements/send/multiple"] = c => SendValues(c, c.F["data"].AsObject(), false, false);
            _routes["/achievements/claim"] = Claim;
            _routes["/api/signed/ads/reward/video/create"] = RecordActionToken;
            _routes["/liveops/get"] = c => new JsonObject { ["value"] = Obj(_state, "liveops")[c.S("key") ?? ""]?.DeepClone() };
            _routes["/public/user/get/usernames"] = Usernames;
            _routes["/friendship/search"] = Search;
            _routes["/friendship/add/facebook"] = c => AddFacebook(c, false);
            _routes["/friendship/add/facebook/friends"] = c => AddFacebook(c, true);
            _routes["/public/cross_promotion/get"] = CrossPromotion;
            _routes["/application/get/hub"] = Hub;
        }

        #region Account

        /// <summary>
        /// One account per device: a known device gets its account back, a new one the application's starting pack.
        /// </summary>
        private JsonObject CreateAnonymous(Call c)
        {
            string deviceId = c.S("deviceId");
            JsonObject player = ByDevice(deviceId);
            bool isNew = player == null;
            if (isNew)
            {
                string id = "p-" + NewToken().Substring(0, 12);
                player = new JsonObject { ["id"] = id, ["token"] = NewToken(), ["deviceId"] = deviceId, ["username"] = "Player" + (Players.Count + 1) };
                Players[id] = player;
                if (Str(c.App?["modules"]?["shop"]?["starting_inventory"]) is string pack)
                {
                    GrantContent(c.App, player, Product(c.App, "product_packs", pack), 1, new JsonArray());
                }
            }
            return new JsonObject { ["id"] = Str(player["id"]), ["token"] = Str(player["token"]), ["new_user"] = isNew };
        }

        private JsonObject GetUserData(Call c)
        {
            JsonObject stored = Obj(c.Player, "custom_user_data"), answer = new JsonObject();
            foreach (JsonNode id in c.F["containers_id"].AsArray())
            {
                if (stored[Str(id)] != null)
                {
                    answer[Str(id)] = stored[Str(id)].DeepClone();
                }
            }
            return new JsonObject { ["custom_user_data"] = answer };
        }

        private JsonObject SendUserData(Call c)
        {
            JsonObject stored = Obj(c.Player, "custom_user_data");
            foreach (var module in c.F["custom_user_data"].AsObject())
            {
                stored[module.Key] = module.Value?.DeepClone();
            }
            return new JsonObject();
        }

        /// <summary>
        /// Earn (sign 1) or pay (sign -1) a positive amount, without overdraft; the amount key must be
        /// Encryption.Encrypt(amount, timestamp), the lower-case hex SHA-256 of "amount:timestamp".
        /// </summary>
        private JsonObject Transaction(Call c, string currency, int sign)
        {
            int amount = c.I("amount");
            string key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(amount + ":" + c.F["timestamp"]))).ToLowerInvariant();
            JsonObject wallets = Wallets(c.Player);
            int balance = Int(wallets[currency]) + sign * amount;
            if (c.S("amountKey") != key || amount <= 0 || balance < 0)
            {
                throw new ApiError(UNKNOWN_ERROR, "Wrong amount or amount key for " + currency + ".");
            }
            wallets[currency] = balance;
            return new JsonObject { ["transaction"] = new JsonObject { ["balance"] = balance } };
        }

        #endregion Account

        #region Shop

        private JsonObject Catalogue(JsonObject app) => Obj(Obj(_state, "catalogues"), Str(app["slug"]));

        private JsonObject Category(JsonObject app, string categoryId)
        {
            return Catalogue(app)[categoryId ?? ""] as JsonObject ?? throw new ApiError(UNKNOWN_ERROR, "Unknown category " + categoryId + ".");
        }

        private JsonObject Product(JsonObject app, string categoryId, string productId)
        {
            return Obj(Category(app, categoryId), "products")[productId ?? ""] as JsonObject ?? throw new ApiError(UNKNOWN_ERROR, "Unknown product " + productId + ".");
        }

        /// <summary>
        /// What the player holds of a category, by product id: quantity and activated.
        /// </summary>
        private static JsonObject Owned(JsonObject player, JsonObject app, string categoryId)
        {
            return Obj(Obj(Obj(player, "inventory"), Str(app["slug"])), categoryId);
        }

        /// <summary>
        /// A category's fields without its products.
        /// </summary>
        private JsonObject CategoryMeta(JsonObject app, string categoryId)
        {
            var meta = (JsonObject)Category(app, categoryId).DeepClone();
            meta.Remove("products");
            meta["category_id"] = categoryId;
            return meta;
        }

        /// <summary>
        /// A product's definition with its assets (the client needs the key), and the player's quantity and
        /// activation (none for admin).
        /// </summary>
        private JsonObject ProductView(JsonObject app, string categoryId, string productId, JsonObject player)
        {
            var view = (JsonObject)Product(app, categoryId, productId).DeepClone();
            JsonObject owned = player == null ? new JsonObject() : Obj(Owned(player, app, categoryId), productId);
            view["category_id"] = categoryId;
            view["product_id"] = productId;
            view["quantity"] = Int(owned["quantity"]);
            view["activated"] = Bool(owned["activated"]);
            view["assets"] ??= new JsonObject();
            view["category"] = CategoryMeta(app, categoryId);
            return view;
        }

        private JsonObject CategoryView(JsonObject app, string categoryId, JsonObject player)
        {
            JsonObject view = CategoryMeta(app, categoryId);
            var products = new JsonArray();
            foreach (var product in Obj(Category(app, categoryId), "products"))
            {
                products.Add(ProductView(app, categoryId, product.Key, player));
            }
            view["products"] = products;
            return view;
        }

        private JsonObject CatalogueView(JsonObject app, JsonObject player)
        {
            var view = new JsonObject();
            foreach (var category in Catalogue(app))
            {
                view[category.Key] = CategoryView(app, category.Key, player);
            }
            return view;
        }

        /// <summary>
        /// Adds to the player's quantity (a pack also gives its content) and appends the products' views.
        /// </summary>
        private void Grant(JsonObject app, JsonObject player, string categoryId, string productId, int quantity, JsonArray into)
        {
            JsonObject product = Product(app, categoryId, productId), owned = Obj(Owned(player, app, categoryId), productId);
            owned["quantity"] = Int(owned["quantity"]) + quantity;
            into.Add(ProductView(app, categoryId, productId, player));
            if (categoryId == "product_packs")
            {
                GrantContent(app, player, product, quantity, into);
            }
        }

        private void GrantContent(JsonObject app, JsonObject player, JsonObject pack, int quantity, JsonArray into)
        {
            foreach (JsonNode item in pack["content"] as JsonArray ?? new JsonArray())
            {
                Grant(app, player, Str(item["category_id"]), Str(item["product_id"]), Int(item["quantity"]) * quantity, into);
            }
        }

        private JsonObject Buy(Call c)
        {
            string categoryId = c.S("category_id"), productId = c.S("product_id"), currency = c.S("currency") ?? "";
            int quantity = c.I("quantity");
            JsonNode price = Product(c.App, categoryId, productId)["prices"]?[currency];
            JsonObject wallets = Wallets(c.Player);
            int balance = Int(wallets[currency]) - Int(price) * quantity;
            if (price == null || balance < 0)
            {
                throw new ApiError(UNKNOWN_ERROR, "No price in or not enough " + currency + " for " + productId + ".");
            }
            wallets[currency] = balance;
            var products = new JsonArray();
            Grant(c.App, c.Player, categoryId, productId, quantity, products);
            return new JsonObject { ["products"] = products };
        }

        /// <summary>
        /// multiActivations: 1 any number active, 2 refused while another is active, 3 the others go off.
        /// </summary>
        private JsonObject Activate(Call c)
        {
            string categoryId = c.S("category_id"), productId = c.S("product_id");
            JsonObject owned = Obj(Owned(c.Player, c.App, categoryId), productId);
            if (Int(owned["quantity"]) < 1)
            {
                throw new ApiError(UNKNOWN_ERROR, "Product not owned.");
            }
            int rule = Int(Category(c.App, categoryId)["multiActivations"]);
            foreach (var other in Owned(c.Player, c.App, categoryId))
            {
                if (other.Key == productId || !Bool(other.Value["activated"]) || rule == 1)
                {
                    continue;
                }
                if (rule != 3)
                {
                    throw new ApiError(UNKNOWN_ERROR, "Multi activations are not allowed.");
                }
                other.Value["activated"] = false;
            }
            owned["activated"] = true;
            return new JsonObject { ["product"] = ProductView(c.App, categoryId, productId, c.Player) };
        }

        /// <summary>
        /// Uses up the quantity asked (one when none is given) of the product.
        /// </summary>
        private JsonObject Use(Call c)
        {
            string categoryId = c.S("category_id"), productId = c.S("product_id");
            int quantity = c.F["quantity"] == null ? 1 : c.I("quantity");
            JsonObject owned = Obj(Owned(c.Player, c.App, categoryId), productId);
            if (Int(owned["quantity"]) < quantity)
            {
                throw new ApiError(UNKNOWN_ERROR, "Not enough " + productId + " left.");
            }
            owned["quantity"] = Int(owned["quantity"]) - quantity;
            return new JsonObject { ["product"] = ProductView(c.App, categoryId, productId, c.Player) };
        }

        #endregion Shop

        #region Achievements

        private JsonObject Achievements(JsonObject app) => Obj(Obj(_state, "achievements"), Str(app["slug"]));

        /// <summary>
        /// The player's state per achievement id: value, and the thresholds crossed by index.
        /// </summary>
        private static JsonObject AchievementStates(JsonObject player, JsonObject app)
        {
            return Obj(Obj(player, "achievements"), Str(app["slug"]));
        }

        /// <summary>
        /// Definitions with the player's value and the action tokens issued and not claimed yet.
        /// </summary>
        private JsonObject AchievementsView(JsonObject app, JsonObject player)
        {
            var view = new JsonObject();
            foreach (var definition in Achievements(app))
            {
                var achievement = (JsonObject)definition.Value.DeepClone();
                JsonObject state = player == null ? new JsonObject() : Obj(AchievementStates(player, app), definition.Key);
                achievement["user_value"] = Int(state["value"]);
                var thresholds = achievement["thresholds"].AsArray();
                for (int i = 0; i < thresholds.Count; i++)
                {
                    JsonNode issued = state["thresholds"]?[i.ToString()];
                    if (issued?["action_token"] != null && !Bool(issued["claimed"]))
                    {
                        thresholds[i]["actionToken"] = new JsonObject { ["action_id"] = Str(issued["action_id"]), ["action_token"] = Str(issued["action_token"]) };
                    }
                }
                view[definition.Key] = achievement;
            }
            return view;
        }

        /// <summary>
        /// Sets (or adds to) the values; each threshold crossed for the first time gets an action token, or with
        /// claim its prize at once. Unknown ids are skipped.
        /// </summary>
        private JsonObject SendValues(Call c, JsonObject values, bool increment, bool claim)
        {
            var tokens = new JsonArray();
            var products = new JsonArray();
            foreach (var value in values)
            {
                if (Achievements(c.App)[value.Key] is not JsonObject definition)
                {
                    continue;
                }
                JsonObject state = Obj(AchievementStates(c.Player, c.App), value.Key), issuedAll = Obj(state, "thresholds");
                int old = Int(state["value"]), now = increment ? old + Int(value.Value) : Int(value.Value);
                state["value"] = now;
                var thresholds = definition["thresholds"].AsArray();
                for (int i = 0; i < thresholds.Count; i++)
                {
                    int threshold = Int(thresholds[i]["value"]);
                    if (old >= threshold || threshold > now || issuedAll[i.ToString()] != null)
                    {
                        continue;
                    }
                    var issued = new JsonObject();
                    issuedAll[i.ToString()] = issued;
                    if (claim)
                    {
                        issued["claimed"] = true;
                        GrantPrize(c, thresholds[i]["prize"], products);
                    }
                    else
                    {
                        issued["action_id"] = "ACHIEVEMENT_" + value.Key;
                        issued["action_token"] = NewToken();
                        tokens.Add(new JsonObject { ["action_id"] = Str(issued["action_id"]), ["action_token"] = Str(issued["action_token"]), ["data"] = new JsonObject { ["threshold"] = i } });
                    }
                }
            }
            var userValues = new JsonObject();
            foreach (var state in AchievementStates(c.Player, c.App))
            {
                userValues[state.Key] = Int(state.Value["value"]);
            }
            return claim
                ? new JsonObject { ["achievements"] = userValues, ["products"] = products, ["profile"] = Profile(c.Player) }
                : new JsonObject { ["achievements"] = userValues, ["action_tokens"] = tokens };
        }

        private void GrantPrize(Call c, JsonNode prize, JsonArray into)
        {
            if (prize != null)
            {
                Grant(c.App, c.Player, Str(prize["category_id"]), Str(prize["product_id"]), Int(prize["quantity"]), into);
            }
        }

        private JsonObject Claim(Call c)
        {
            string token = c.S("action_token");
            foreach (var achievement in AchievementStates(c.Player, c.App))
            {
                foreach (var issued in Obj(achievement.Value.AsObject(), "thresholds"))
                {
                    if (Str(issued.Value["action_token"]) != token || Bool(issued.Value["claimed"]) || Str(issued.Value["action_id"]) != c.S("action_id"))
                    {
                        continue;
                    }
                    issued.Value["claimed"] = true;
                    var products = new JsonArray();
                    GrantPrize(c, Achievements(c.App)[achievement.Key]["thresholds"][int.Parse(issued.Key)]["prize"], products);
                    return new JsonObject { ["products"] = products, ["profile"] = Profile(c.Player) };
                }
            }
            throw new ApiError(UNKNOWN_ERROR, "Unknown or already claimed action token.");
        }

        /// <summary>
        /// Records a signed action (a rewarded video seen) under its token; a token is accepted once.
        /// </summary>
        private JsonObject RecordActionToken(Call c)
        {
            string token = c.S("action_token");
            JsonObject recorded = Obj(c.Player, "action_tokens");
            if (token == null || recorded[token] != null)
            {
                throw new ApiError(UNKNOWN_ERROR, "Action token missing or already used.");
            }
            recorded[token] = new JsonObject
            {
                ["action_token"] = token,
                ["action_id"] = c.S("action_id"),
                ["data"] = c.F["data"]?.DeepClone(),
                ["date"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            return new JsonObject { ["action_token"] = recorded[token].DeepClone() };
        }

        #endregion Achievements

        #region Social and promotion

        /// <summary>
        /// Up to limit names of the seeded pool, in random order, but the excluded one(s) and those with the
        /// excluded prefix.
        /// </summary>
        private JsonObject Usernames(Call c)
        {
            JsonNode exclude = c.F["exclude"];
            var excluded = exclude is JsonArray list ? list.Select(Str).ToList() : new List<string> { Str(exclude) };
            string prefix = c.S("excludePrefix");
            var names = _state["usernames"].AsArray().Select(Str)
                .Where(name => !excluded.Contains(name) && (prefix == null || !name.StartsWith(prefix)))
                .OrderBy(name => Random.Shared.Next()).Take(c.I("limit"));
            return new JsonObject { ["usernames"] = new JsonArray(names.Select(name => (JsonNode)name).ToArray()) };
        }

        private JsonObject Search(Call c)
        {
            string prefix = c.S("prefix") ?? "";
            var users = new JsonArray();
            foreach (var player in Players)
            {
                if (player.Value != c.Player && Str(player.Value["username"]).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    users.Add(UserView(player.Value.AsObject()));
                }
            }
            return new JsonObject { ["users"] = users };
        }

        /// <summary>
        /// Keeps the player's Facebook friends' ids; with friends, the players behind those ids become friends
        /// both ways. Answers the ids kept and the player's friends.
        /// </summary>
        private JsonObject AddFacebook(Call c, bool befriend)
        {
            // The ids come as a JSON string holding the array's JSON text.
            JsonObject known = Obj(c.Player, "facebook_friends"), friends = Obj(c.Player, "friends");
            foreach (JsonNode id in JsonNode.Parse(c.S("facebook_ids")).AsArray())
            {
                known[Str(id)] = true;
                foreach (var other in Players)
                {
                    if (befriend && other.Value != c.Player && Str(other.Value["facebook_id"]) == Str(id))
                    {
                        friends[other.Key] = true;
                        Obj(other.Value.AsObject(), "friends")[Str(c.Player["id"])] = true;
                    }
                }
            }
            var friendViews = new JsonArray(friends.Select(friend => (JsonNode)UserView(Players[friend.Key].AsObject())).ToArray());
            return new JsonObject { ["facebook_ids"] = new JsonArray(known.Select(id => (JsonNode)id.Key).ToArray()), ["friends"] = friendViews };
        }

        /// <summary>
        /// The Application shape, also read as a cross-promotion model: the record with its organization.
        /// </summary>
        private JsonObject AppView(JsonObject app)
        {
            var view = (JsonObject)app.DeepClone();
            string orgSlug = Str(app["orgSlug"]);
            view["organization"] = new JsonObject { ["name"] = Str(Obj(_state, "organizations")[orgSlug ?? ""]?["name"]), ["slug"] = orgSlug };
            return view;
        }

        /// <summary>
        /// Another application with a media for the format, one with a link for the platform first.
        /// </summary>
        private JsonObject CrossPromotion(Call c)
        {
            string format = c.S("format") ?? "", platform = c.S("platform") ?? "";
            JsonObject promoted = Obj(_state, "applications").Select(app => app.Value.AsObject())
                .Where(app => app != c.App && app["cross_promotion"]?["medias"]?[format] != null)
                .OrderBy(app => app["cross_promotion"]["links"]?[platform] == null)
                .FirstOrDefault() ?? throw new ApiError(UNKNOWN_ERROR, "No promotion for " + format + ".");
            return new JsonObject { ["application"] = AppView(promoted) };
        }

        /// <summary>
        /// The applications of the organization named by the prefix.
        /// </summary>
        private JsonObject Hub(Call c)
        {
            var apps = Obj(_state, "applications").Select(app => AppView(app.Value.AsObject()))
                .Where(app => Str(app["organization"]["name"]) == c.S("prefix"));
            return new JsonObject { ["applications"] = new JsonArray(apps.ToArray()) };
        }

        #endregion Social and promotion
    }
}
