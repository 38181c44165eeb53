// Backend stand-in: the gaming cloud's member routes (members, organizations, applications, shop and achievements admin).
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public partial class BackendServer
    {
        private void AddAdminRoutes()
        {
            _routes["/admin/member/create"] = CreateMember;
            _routes["/admin/member/login"] = Login;
            _routes["/admin/member/get/applications"] = Memberships;
            _routes["/admin/organization/create"] = CreateOrganization;
            _routes["/application/get"] = GetApplication;
            _routes["/admin/application/get"] = GetApplication;
            _routes["/admin/application/create"] = CreateApplication;
            _routes["/admin/application/update"] = UpdateApplication;
            _routes["/admin/shop/catalogue/get"] = c => new JsonObject { ["catalogue"] = CatalogueView(c.App, null) };
            _routes["/admin/achievements/get"] = c => new JsonObject { ["achievements"] = AchievementsView(c.App, null) };
            _routes["/admin/shop/category/create"] = c => SaveCategory(c, true);
            _routes["/admin/shop/category/update"] = c => SaveCategory(c, false);
            _routes["/admin/shop/product/create"] = c => new JsonObject { ["product"] = SaveProduct(c, true) };
            _routes["/admin/shop/product/update"] = c => new JsonObject { ["product"] = SaveProduct(c, false) };
            _routes["/admin/product_packs/create"] = c => new JsonObject { ["product_packs"] = SaveProduct(c, true) };
            _routes["/admin/product_packs/update"] = c => new JsonObject { ["product_packs"] = SaveProduct(c, false) };
            _routes["/admin/shop/product/asset/add"] = c => SaveAsset(c, true, false);
            _routes["/admin/shop/product/asset/update"] = c => SaveAsset(c, false, false);
            _routes["/admin/shop/product/asset/remove"] = c => SaveAsset(c, false, true);
        }

        #region Members and organizations

        private JsonObject Session(JsonObject member)
        {
            member["token"] = NewToken();
            return new JsonObject { ["id"] = Str(member["id"]), ["token"] = Str(member["token"]) };
        }

        private JsonObject CreateMember(Call c)
        {
            string mail = c.S("mail");
            if (string.IsNullOrEmpty(mail) || Obj(_state, "members").Any(member => Str(member.Value["mail"]) == mail))
            {
                throw new ApiError(UNKNOWN_ERROR, "Mail missing or already used.");
            }
            string id = "m-" + NewToken().Substring(0, 12);
            var created = new JsonObject { ["id"] = id, ["mail"] = mail, ["password"] = c.S("password") };
            Obj(_state, "members")[id] = created;
            return Session(created);
        }

        private JsonObject Login(Call c)
        {
            JsonNode found = Obj(_state, "members").Select(member => member.Value)
                .FirstOrDefault(member => Str(member["mail"]) == c.S("mail") && Str(member["password"]) == c.S("password"));
            return Session(found as JsonObject ?? throw new ApiError(UNKNOWN_ERROR, "Wrong mail or password."));
        }

        private bool IsMember(JsonObject member, string orgSlug)
        {
            return Obj(_state, "organizations")[orgSlug ?? ""]?["members"] is JsonArray members && members.Any(id => Str(id) == Str(member["id"]));
        }

        /// <summary>
        /// The member's organizations keyed by slug, each with its applications.
        /// </summary>
        private JsonObject Memberships(Call c)
        {
            var memberships = new JsonObject();
            foreach (var org in Obj(_state, "organizations").Where(org => IsMember(c.Member, org.Key)))
            {
                var apps = Obj(_state, "applications").Where(app => Str(app.Value["orgSlug"]) == org.Key).Select(app => (JsonNode)AppView(app.Value.AsObject()));
                memberships[org.Key] = new JsonObject { ["name"] = Str(org.Value["name"]), ["slug"] = org.Key, ["applications"] = new JsonArray(apps.ToArray()) };
            }
            return new JsonObject { ["memberships"] = memberships };
        }

        private JsonObject CreateOrganization(Call c)
        {
            string slug = c.S("slug");
            if (string.IsNullOrEmpty(slug) || Obj(_state, "organizations")[slug] != null)
            {
                throw new ApiError(UNKNOWN_ERROR, "Organization slug missing or already used.");
            }
            Obj(_state, "organizations")[slug] = new JsonObject { ["name"] = c.S("name"), ["members"] = new JsonArray { Str(c.Member["id"]) } };
            return new JsonObject();
        }

        #endregion Members and organizations

        #region Applications

        private JsonObject GetApplication(Call c)
        {
            return new JsonObject { ["application"] = AppView(App(c.S("appSlug"))) };
        }

        private JsonObject CreateApplication(Call c)
        {
            string slug = c.S("slug"), orgSlug = c.S("orgSlug");
            if (!IsMember(c.Member, orgSlug))
            {
                throw new ApiError(UNKNOWN_ERROR, "Not a member of " + orgSlug + ".");
            }
            if (string.IsNullOrEmpty(slug) || Obj(_state, "applications")[slug] != null)
            {
                throw new ApiError(UNKNOWN_ERROR, "Application slug missing or already used.");
            }
            Obj(_state, "applications")[slug] = new JsonObject { ["name"] = c.S("name"), ["slug"] = slug, ["orgSlug"] = orgSlug };
            return new JsonObject();
        }

        /// <summary>
        /// Updates the application named by the sent slug with the values sent; an uploaded file becomes its icon.
        /// </summary>
        private JsonObject UpdateApplication(Call c)
        {
            JsonObject app = App(c.S("slug"));
            if (!IsMember(c.Member, Str(app["orgSlug"])))
            {
                throw new ApiError(UNKNOWN_ERROR, "Not a member of " + Str(app["orgSlug"]) + ".");
            }
            Merge(app, c, "slug", "orgSlug", "organization");
            if (c.File != null)
            {
                app["icon_url"] = Store("apps/" + c.S("slug") + "/" + c.FileName, c.File);
            }
            return new JsonObject { ["application"] = AppView(app) };
        }

        #endregion Applications

        #region Shop admin

        private JsonObject SaveCategory(Call c, bool create)
        {
            string categoryId = c.S("category_id");
            if (create)
            {
                if (string.IsNullOrEmpty(categoryId) || Catalogue(c.App)[categoryId] != null)
                {
                    throw new ApiError(UNKNOWN_ERROR, "Category id missing or already used.");
                }
                Catalogue(c.App)[categoryId] = new JsonObject { ["products"] = new JsonObject() };
            }
            Merge(Category(c.App, categoryId), c, "products", "category_id");
            return new JsonObject { ["category"] = CategoryView(c.App, categoryId, null) };
        }

        /// <summary>
        /// Creates or updates a product (or pack) definition; an uploaded file becomes its icon.
        /// </summary>
        private JsonObject SaveProduct(Call c, bool create)
        {
            string categoryId = c.S("category_id"), productId = c.S("product_id");
            JsonObject products = Obj(Category(c.App, categoryId), "products");
            if (create)
            {
                if (string.IsNullOrEmpty(productId) || products[productId] != null)
                {
                    throw new ApiError(UNKNOWN_ERROR, "Product id missing or already used.");
                }
                products[productId] = new JsonObject();
            }
            JsonObject product = Product(c.App, categoryId, productId);
            Merge(product, c, "category_id", "product_id", "quantity", "activated", "category", "sku");
            if (c.File != null)
            {
                product["icon_url"] = Store("shop/" + categoryId + "/" + productId + "/" + c.FileName, c.File);
            }
            return ProductView(c.App, categoryId, productId, null);
        }

        /// <summary>
        /// Adds, replaces or removes one asset of a product; the uploaded file is served at the asset's URL.
        /// </summary>
        private JsonObject SaveAsset(Call c, bool add, bool remove)
        {
            string categoryId = c.S("category_id"), productId = c.S("product_id"), assetId = c.S("asset_id") ?? "";
            JsonObject assets = Obj(Product(c.App, categoryId, productId), "assets");
            if (add == (assets[assetId] != null))
            {
                throw new ApiError(UNKNOWN_ERROR, "Asset " + assetId + (add ? " already exists." : " not found."));
            }
            if (remove)
            {
                assets.Remove(assetId);
            }
            else
            {
                var asset = new JsonObject { ["source_type"] = c.S("source_type") };
                if (c.File != null)
                {
                    string url = Store("shop/" + categoryId + "/" + productId + "/" + assetId + Path.GetExtension(c.FileName), c.File);
                    asset[c.S("source_type") == "assetbundle" ? "url_assetbundle" : "url"] = url;
                }
                assets[assetId] = asset;
            }
            return new JsonObject { ["product"] = ProductView(c.App, categoryId, productId, null) };
        }

        #endregion Shop admin
    }
}
