// Backend stand-in: the player's routes (account, wallets, shop, achievements, social, promotion, liveops).
using System;
using System.Collections.Generic;
using System.Linq;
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
            _routes["/achievements/send/multiple"] = c => SendValues(c, c.F["data"] as JsonObject ?? new JsonObject(), false, false);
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
        /// One account per device: a known device gets its account back, a new one gets the starting wallets
        /// and the content of the application's starting pack.
        /// </summary>
        private JsonObject CreateAnonymous(Call c)
        {
            string deviceId = c.S("deviceId");
            JsonObject player = ByDevice(deviceId);
            bool isNew = player == null;
            if (isNew)
            {
                string id = "p-" + NewToken().Substring(0, 12);
                player = new JsonObject { ["id"] = id, ["token"] = NewToken(), ["deviceId"] = deviceId, ["team"] = c.F["team"]?.DeepClone(), ["username"] = "Player" + (Players.Count + 1) };
                InitPlayer(player);
                Players[id] = player;
                string pack = Str(c.App["modules"]?["shop"]?["starting_inventory"]);
                if (pack != null)
                {
                    foreach (JsonNode item in Product(c.App, "product_packs", pack)["content"].AsArray())
                    {
                        Grant(c.App, player, Str(item["category_id"]), Str(item["product_id"]), Int(item["quantity"]), new JsonArray());
                    }
                }
            }
            return new JsonObject { ["id"] = Str(player["id"]), ["token"] = Str(player["token"]), ["new_user"] = isNew };
        }

        private JsonObject GetUserData(Call c)
        {
            JsonObject stored = Obj(c.Player, "custom_user_data"), answer = new JsonObject();
            foreach (JsonNode id in c.F["containers_id"] as JsonArray ?? new JsonArray())
            {
                if (stored[Str(id) ?? ""] != null)
                {
                    answer[Str(id)] = stored[Str(id)].DeepClone();
                }
            }
            return new JsonObject { ["custom_user_data"] = answer };
        }

        private JsonObject SendUserData(Call c)
        {
            JsonObject stored = Obj(c.Player, "custom_user_data");
            foreach (var module in c.F["custom_user_data"] as JsonObject ?? new JsonObject())
            {
                stored[module.Key] = module.Value?.DeepClone();
            }
            return new JsonObject { ["custom_user_data"] = stored.DeepClone() };
        }

        /// <summary>
        /// Earn (sign 1) or pay (sign -1); the amount key, when sent, must be Encryption.Encrypt(amount, timestamp).
        /// </summary>
        private JsonObject Transaction(Call c, string currency, int sign)
        {
            int amount = c.I("amount");
            if (c.F["timestamp"] is JsonValue time && time.TryGetValue(out long timestamp) && c.S("amountKey") != Sha256(amount + ":" + timestamp))
            {
                throw new ApiError(UNKNOWN_ERROR, "Wrong amount key.");
            }
            JsonObject wallets = Obj(c.Player, "wallets");
            int balance = Int(wallets[currency]) + sign * amount;
            if (amount <= 0 || balance < 0)
            {
                throw new ApiError(UNKNOWN_ERROR, "Wrong amount for " + currency + ".");
            }
            wallets[currency] = balance;
            return new JsonObject { ["transaction"] = new JsonObject { ["balance"] = balance, ["amount"] = sign * amount, ["currency"] = currency, ["source"] = c.I("source") } };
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

        private static JsonObject Owned(JsonObject player, JsonObject app, string categoryId, string productId)
        {
            return Obj(Obj(Obj(Obj(player, "inventory"), Str(app["slug"])), categoryId), productId);
        }

        /// <summary>
        /// A category's fields without its products.
        /// </summary>
        private JsonObject CategoryMeta(JsonObject app, string categoryId)
        {
            var meta = (JsonObject)Category(app, categoryId).DeepClone();
            meta.Remove("products");
            meta["category_id"] = categoryId;
            if (meta["icon_url"] != null)
            {
                meta["icon_url"] = Abs(Str(meta["icon_url"]));
            }
            return meta;
        }

        /// <summary>
        /// A product's definition with the player's quantity and activation (none for admin).
        /// </summary>
        private JsonObject ProductView(JsonObject app, string categoryId, string productId, JsonObject player)
        {
            var view = (JsonObject)Product(app, categoryId, productId).DeepClone();
            JsonObject owned = player == null ? new JsonObject() : Owned(player, app, categoryId, productId);
            view["category_id"] = categoryId;
            view["product_id"] = productId;
            view["quantity"] = Int(owned["quantity"]);
            view["activated"] = Bool(owned["activated"]);
            view["icon_url"] = Abs(Str(view["icon_url"]));
            foreach (string key in new[] { "prices", "assets", "custom" })
            {
                view[key] = view[key] ?? new JsonObject();
            }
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
            foreach (string categoryId in Catalogue(app).Select(category => category.Key).ToList())
            {
                view[categoryId] = CategoryView(app, categoryId, player);
            }
            return view;
        }

        /// <summary>
        /// Adds to the player's quantity (a pack also gives its content) and appends the products' views.
        /// </summary>
        private void Grant(JsonObject app, JsonObject player, string categoryId, string productId, int quantity, JsonArray into)
        {
            JsonObject product = Product(app, categoryId, productId), owned = Owned(player, app, categoryId, productId);
            owned["quantity"] = Int(owned["quantity"]) + quantity;
            into.Add(ProductView(app, categoryId, productId, player));
            if (categoryId == "product_packs")
            {
                foreach (JsonNode item in product["content"] as JsonArray ?? new JsonArray())
                {
                    Grant(app, player, Str(item["category_id"]), Str(item["product_id"]), Int(item["quantity"]) * quantity, into);
                }
            }
        }

        private JsonObject Buy(Call c)
        {
            string categoryId = c.S("category_id"), productId = c.S("product_id"), currency = c.S("currency") ?? "";
            int quantity = Math.Max(1, c.I("quantity"));
            JsonNode price = Product(c.App, categoryId, productId)["prices"]?[currency];
            if (price == null)
            {
                throw new ApiError(UNKNOWN_ERROR, "No price in " + currency + " for " + productId + ".");
            }
            JsonObject wallets = Obj(c.Player, "wallets");
            int balance = Int(wallets[currency]) - Int(price) * quantity;
            if (balance < 0)
            {
                throw new ApiError(UNKNOWN_ERROR, "Not enough " + currency + ".");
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
            Product(c.App, categoryId, productId);
            JsonObject owned = Owned(c.Player, c.App, categoryId, productId);
            if (Int(owned["quantity"]) < 1)
            {
                throw new ApiError(UNKNOWN_ERROR, "Product not owned.");
            }
            int rule = Int(Category(c.App, categoryId)["multiActivations"]);
            foreach (var other in Obj(Obj(Obj(c.Player, "inventory"), Str(c.App["slug"])), categoryId))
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

        private JsonObject Use(Call c)
        {
            string categoryId = c.S("category_id"), productId = c.S("product_id");
            Product(c.App, categoryId, productId);
            JsonObject owned = Owned(c.Player, c.App, categoryId, productId);
            int quantity = c.F["quantity"] == null ? 1 : c.I("quantity");
            if (Int(owned["quantity"]) < quantity)
            {
                throw new ApiError(UNKNOWN_ERROR, "Not enough " + productId + ".");
            }
            owned["quantity"] = Int(owned["quantity"]) - quantity;
            return new JsonObject { ["product"] = ProductView(c.App, categoryId, productId, c.Player) };
        }

        #endregion Shop

        #region Achievements

        private JsonObject Achievements(JsonObject app) => Obj(Obj(_state, "achievements"), Str(app["slug"]));

        private static JsonObject AchievementState(JsonObject player, JsonObject app, string id)
        {
            return Obj(Obj(Obj(player, "achievements"), Str(app["slug"])), id);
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
                JsonObject state = player == null ? new JsonObject() : AchievementState(player, app, definition.Key);
                achievement["user_value"] = Int(state["value"]);
                var thresholds = achievement["thresholds"].AsArray();
                for (int i = 0; i < thresholds.Count; i++)
                {
                    JsonNode issued = state["thresholds"]?[i.ToString()];
                    if (issued?["action_token"] != null && !Bool(issued["claimed"]))
                    {
                        thresholds[i]["actionToken"] = new JsonObject { ["action_id"] = Str(issued["action_id"]), ["action_token"] = Str(issued["action_token"]) };
                    }
                    if (thresholds[i]["prize"] is JsonObject prize)
                    {
                        prize["icon_url"] = Abs(Str(prize["icon_url"]));
                    }
                }
                view[definition.Key] = achievement;
            }
            return view;
        }

        /// <summary>
        /// Sets (or adds to) the values; each threshold crossed for the first time gets an action token, or with
        /// claim its prize at once. Unknown ids are refused for a single value and skipped in a batch.
        /// </summary>
        private JsonObject SendValues(Call c, JsonObject values, bool increment, bool claim)
        {
            var tokens = new JsonArray();
            var products = new JsonArray();
            foreach (var value in values)
            {
                if (Achievements(c.App)[value.Key] is not JsonObject definition)
                {
                    if (values.Count == 1)
                    {
                        throw new ApiError(UNKNOWN_ERROR, "Unknown achievement " + value.Key + ".");
                    }
                    continue;
                }
                JsonObject state = AchievementState(c.Player, c.App, value.Key);
                int old = Int(state["value"]), now = increment ? old + Int(value.Value) : Int(value.Value);
                state["value"] = now;
                var thresholds = definition["thresholds"].AsArray();
                for (int i = 0; i < thresholds.Count; i++)
                {
                    int threshold = Int(thresholds[i]["value"]);
                    JsonObject issued = Obj(Obj(state, "thresholds"), i.ToString());
                    if (old >= threshold || threshold > now || issued.Count > 0)
                    {
                        continue;
                    }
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
            foreach (var state in Obj(Obj(c.Player, "achievements"), Str(c.App["slug"])))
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
            foreach (var achievement in Obj(Obj(c.Player, "achievements"), Str(c.App["slug"])))
            {
                foreach (var issued in Obj(achievement.Value.AsObject(), "thresholds"))
                {
                    if (token == null || Str(issued.Value["action_token"]) != token || Bool(issued.Value["claimed"]) || Str(issued.Value["action_id"]) != c.S("action_id"))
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
                ["data"] = (c.F["data"] as JsonObject ?? new JsonObject()).DeepClone(),
                ["date"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            return new JsonObject { ["action_token"] = recorded[token].DeepClone() };
        }

        #endregion Achievements

        #region Social and promotion

        /// <summary>
        /// Random names from the seeded pool and the players' names, never "Bot" nor the excluded ones.
        /// </summary>
        private JsonObject Usernames(Call c)
        {
            var excluded = new List<string> { "Bot" };
            JsonNode exclude = c.F["exclude"];
            if (Str(exclude) is string text && text.StartsWith("["))
            {
                exclude = JsonNode.Parse(text);
            }
            foreach (JsonNode name in exclude as JsonArray ?? new JsonArray { Str(exclude) })
            {
                excluded.Add(Str(name));
            }
            string prefix = c.S("excludePrefix");
            int limit = c.F["limit"] == null ? 50 : c.I("limit");
            var names = (_state["usernames"] as JsonArray ?? new JsonArray()).Select(Str)
                .Concat(Players.Select(player => Str(player.Value["username"])))
                .Where(name => !string.IsNullOrEmpty(name) && !excluded.Contains(name) && (string.IsNullOrEmpty(prefix) || !name.StartsWith(prefix)))
                .Distinct().OrderBy(name => Random.Shared.Next()).Take(limit);
            return new JsonObject { ["usernames"] = new JsonArray(names.Select(name => (JsonNode)name).ToArray()) };
        }

        private JsonObject Search(Call c)
        {
            string prefix = c.S("prefix") ?? "";
            var users = new JsonArray();
            foreach (var player in Players)
            {
                string name = Str(player.Value["username"]);
                if (player.Value != c.Player && name != null && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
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
            JsonNode ids = c.F["facebook_ids"];
            ids = Str(ids) is string text ? JsonNode.Parse(text) : ids;
            JsonObject known = Obj(c.Player, "facebook_friends"), friends = Obj(c.Player, "friends");
            foreach (JsonNode id in ids as JsonArray ?? new JsonArray())
            {
                known[Str(id) ?? ""] = true;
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
        /// The Application shape, also read as a cross-promotion model: organization, absolute icon and medias.
        /// </summary>
        private JsonObject AppView(JsonObject app)
        {
            var view = (JsonObject)app.DeepClone();
            string orgSlug = Str(app["orgSlug"]);
            view["organization"] = new JsonObject { ["name"] = Str(Obj(_state, "organizations")[orgSlug ?? ""]?["name"]), ["slug"] = orgSlug };
            view["modules"] = view["modules"] ?? new JsonObject();
            if (view["icon_url"] != null)
            {
                view["icon_url"] = Abs(Str(view["icon_url"]));
            }
            foreach (var media in view["cross_promotion"]?["medias"] as JsonObject ?? new JsonObject())
            {
                media.Value["url"] = Abs(Str(media.Value["url"]));
            }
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
        /// The applications of the organization named (or slugged) by the prefix.
        /// </summary>
        private JsonObject Hub(Call c)
        {
            string prefix = c.S("prefix") ?? "";
            var apps = new JsonArray();
            foreach (var app in Obj(_state, "applications"))
            {
                string orgSlug = Str(app.Value["orgSlug"]);
                JsonNode org = Obj(_state, "organizations")[orgSlug ?? ""];
                if (string.Equals(orgSlug, prefix, StringComparison.OrdinalIgnoreCase) || string.Equals(Str(org?["name"]), prefix, StringComparison.OrdinalIgnoreCase))
                {
                    apps.Add(AppView(app.Value.AsObject()));
                }
            }
            return new JsonObject { ["applications"] = apps };
        }

        #endregion Social and promotion
    }
}
