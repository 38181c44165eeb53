/*
 * Scenario tests for the meta-game services: session and account, wallets, shop and shop admin,
 * page flow with ads, and the achievement, inventory and progress-bar UI components. Each scenario
 * starts from TestHost.Fresh, waits on async results with TestHost.Await, and uses TestHost.Run to
 * poll until a condition holds. Where persistence matters, Flush lets the cache write before
 * TestHost.Restart, and the test then checks what was reloaded. The UI scenarios build their
 * GameObject trees in code with Node and Add, then wire serialized fields by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.CustomUserData;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Event;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.Shop.Model;
using AlreNor.Services.UI.Model;
using AlreNor.Services.UI.Unity;
using AlreNor.Template;
using AlreNor.Template.Achievements;
using AlreNor.Template.Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MetaGameTests
{
    /// <summary>
    /// Creates a GameObject, parented under parent when one is given, otherwise as a root object.
    /// </summary>
    private static GameObject Node(string name, GameObject parent = null)
    {
        var node = new GameObject(name);
        if (parent != null)
            node.transform.SetParent(parent.transform);
        return node;
    }

    /// <summary>
    /// Puts a new GameObject named name under the parent component's object (a root object when
    /// parent is null) and returns the added component.
    /// </summary>
    private static T Add<T>(string name, Component parent = null) where T : Component
    {
        return Node(name, parent?.gameObject).AddComponent<T>();
    }

    private static void Flush() // lets the DataCache write its scheduled save
    {
        // The condition never holds, so Run only lets 0.3 of time pass.
        TestHost.Run(() => false, 0.3f);
    }

    [Fact]
    public void S1_SDKInit_CreatesThenReloadsTheAccount()
    {
        TestHost.Fresh();
        TestHost.Await(SDK.Init());
        // Both ids are kept so the restart below can show that no new account or device id was
        // made.
        string id = Session.Instance.Id, device = Session.Instance.DeviceId;
        Assert.Equal(id, TestHost.Await(Account.GetProfile()).Id);

        // The session is kept across restarts; no account is created.
        Flush();
        TestHost.Restart();
        TestHost.Await(SDK.Init());
        Assert.Equal(device, Session.Instance.DeviceId);
        Assert.Equal(id, Session.Instance.Id);
        Assert.Equal(id, TestHost.Await(Account.GetProfile()).Id);

        // ClearCache keeps only the session.
        SDK.ClearCache();
        Assert.Null(DataCache.GetOne<WorkspaceSettings>(WorkspaceSettings.CACHE_KEY));
        TestHost.Restart();
        Assert.Equal(id, Session.Instance.Id);
        Assert.Equal(id, TestHost.Await(Account.ReloadMyself()).Id);

        // Only checks that the ping answer carries a status field.
        Assert.True(TestHost.Await(SDK.Ping())["status"] != null);
    }

    [Fact]
    public void S21_Money_EarnPayAndWalletEvents()
    {
        TestHost.Fresh();
        TestHost.Await(SDK.Init());
        var events = new List<WalletView>();
        // Each event payload is a WalletView, collected in the order it was fired.
        EventDispatcher.AddListener("SOFTWalletChanged", payload => events.Add((WalletView)payload));
        int start = TestHost.Await(MoneyController.GetWallet(CURRENCY.SOFT)).Balance;

        Assert.Equal(start + 50, TestHost.Await(MoneyController.Earn(CURRENCY.SOFT, 50)).Balance);
        Assert.Equal(start + 20, TestHost.Await(MoneyController.Pay(CURRENCY.SOFT, 30)).Balance);
        // Fired locally, then with the server's balance.
        Assert.True(TestHost.Run(() => events.Count == 4));
        Assert.Contains(events.Skip(2), e => e.Balance == start + 20);

        // The balance is read again so the mock payment is measured against the confirmed value.
        int confirmed = TestHost.Await(MoneyController.GetWallet(CURRENCY.SOFT)).Balance;
        Assert.Equal(confirmed - 10, TestHost.Await(MoneyController.MockPayment(CURRENCY.SOFT, 10)).Balance);
        // SetWalletBalance sets an absolute balance rather than adding to it.
        Assert.Equal(7, TestHost.Await(MoneyController.SetWalletBalance(CURRENCY.COINS, 7)).Balance);
        // Without the backend an earning or a payment fails, and the wallet stays as it was.
        TestHost.Await(TestHost.Await(WorkspaceSettings.Get()).Save(new JSONObject { { "localIP", "127.0.0.2" } })); // nothing listens there
        Assert.ThrowsAny<Exception>(() => TestHost.Await(MoneyController.Earn(CURRENCY.COINS, 5)));
        Assert.ThrowsAny<Exception>(() => TestHost.Await(MoneyController.Pay(CURRENCY.COINS, 5)));
        // 8 is also more than the 7 coins held.
        Assert.ThrowsAny<Exception>(() => TestHost.Await(MoneyController.Pay(CURRENCY.COINS, 8)));
        // Three failed calls leave the coins at the 7 set above.
        Assert.Equal(7, TestHost.Await(MoneyController.GetWallets())[CURRENCY.COINS].Balance);
    }

    [Fact]
    public void S22_Shop_CatalogueBuyUseActivateAndStartingInventory()
    {
        TestHost.Fresh();
        TestHost.Await(SDK.Init());
        var catalogue = TestHost.Await(ShopController.GetCatalogue());
        // Kept so the test can later check that syncs update this same category object.
        var boosters = catalogue.Catalogue["boosters"];
        var slowmo = TestHost.Await(ShopController.GetProduct("boosters", "slowmo"));
        Assert.Equal(3, slowmo.Quantity); // the server's starting pack
        Assert.ThrowsAny<Exception>(() => TestHost.Await(ShopController.GetCategory("unknown")));

        TestHost.Await(ShopController.Buy(slowmo, CURRENCY.SOFT));
        Assert.Equal(4, slowmo.Quantity);
        // The shield bought further down costs 50 of the remaining 70, which leaves the 20 noted
        // there.
        Assert.Equal(70, TestHost.Await(MoneyController.GetWallet(CURRENCY.SOFT)).Balance);
        TestHost.Await(ShopController.UseProduct(slowmo, 2));
        // Use takes 2 off the 4 held locally at once.
        Assert.Equal(2, slowmo.Quantity);
        // The server uses as many, once the request reaches it.
        Assert.True(TestHost.Run(() => TestHost.Await(ShopController.SyncCatalogue()).Catalogue["boosters"].Products["slowmo"].Quantity == 2));
        slowmo = boosters.Products["slowmo"]; // the sync rebuilt the category's products

        var blue = catalogue.Catalogue["skins"].Products["skin_blue"];
        TestHost.Await(ShopController.ActivateProduct(blue));
        Assert.Same(blue, TestHost.Await(ShopController.GetActivated())["skins"]);

        var shield = boosters.Products["shield"];
        // BuyUnique leaves a quantity of 1.
        TestHost.Await(ShopController.BuyUnique(shield, CURRENCY.SOFT));
        Assert.Equal(1, shield.Quantity);
        var red = catalogue.Catalogue["skins"].Products["skin_red"];
        Assert.ThrowsAny<Exception>(() => TestHost.Await(ShopController.Buy(red, CURRENCY.SOFT))); // 150 with 20 left
        // The failed purchase leaves the quantity unchanged.
        Assert.Equal(0, red.Quantity);

        // UpdateProducts merges into the held catalogue; the starting inventory sets its quantities again.
        Func<string, string, ShopProduct> owned = (category, product) =>
            new ShopProduct(new JSONObject { { "category_id", category }, { "product_id", product }, { "quantity", 9 } });
        var updated = TestHost.Await(ShopController.UpdateProducts(new List<ShopProduct> { owned("skins", "skin_red"), owned("boosters", "slowmo") }));
        // The merge updates the existing product object in place and returns it, rather than a new
        // copy.
        Assert.Same(slowmo, updated[1]);
        Assert.Equal(9, slowmo.Quantity);
        TestHost.Await(ShopController.UpdateProducts(new List<ShopProduct> { owned("boosters", "magnet") })); // one it does not hold yet
        // A product that was not held before is added with no assets.
        Assert.Null(boosters.Products["magnet"].GetAsset("preview"));
        // A category sent as its products, whose metadata lacks the category id, is left empty.
        var hats = new JSONArray { new JSONObject { { "product_id", "cap" }, { "category", new JSONObject { { "name", "Hats" } } } } };
        Assert.Empty(new ShopCatalogue(new JSONObject { { "hats", hats } }).Catalogue["hats"].Products);
        TestHost.Await(ShopController.LoadStartingInventory());
        // The starting inventory brings slowmo back from 9 to the pack's 3.
        Assert.Equal(3, slowmo.Quantity);

        // "skins" keeps one product active (the others go off), "boosters" any number.
        TestHost.Await(ShopController.ActivateProduct(updated[0]));
        Assert.False(blue.Activated);
        TestHost.Await(ShopController.ActivateProduct(slowmo));
        TestHost.Await(ShopController.ActivateProduct(shield));
        Assert.True(slowmo.Activated);

        // A sync merges into the held catalogue; after a restart the cache answers at once.
        var synced = TestHost.Await(ShopController.SyncCatalogue());
        Assert.Same(catalogue, synced);
        Assert.Same(boosters, synced.Catalogue["boosters"]);
        Flush();
        TestHost.Restart();
        ShopCatalogue restored = null;
        // Then is given no Await: the cached catalogue answers right away, so restored is already
        // set on the next line.
        ShopSDK.GetCatalogue(false).Then(c => restored = c);
        // The unique shield bought before the restart comes back from the cache.
        Assert.Equal(1, restored.Catalogue["boosters"].Products["shield"].Quantity);
    }

    [Fact]
    public void S23_ShopAdmin_CategoriesProductsAssetsAndPacks()
    {
        TestHost.Fresh();
        TestHost.Await(MemberController.Login("dev@studio.example", "secret"));
        // Six hex characters of a new Guid keep this run's category apart from those left by
        // earlier runs.
        string id = "hats_" + Guid.NewGuid().ToString("N").Substring(0, 6);

        TestHost.Await(ShopAdmin.GetCatalogue()); // held from here: the changes below are merged into it
        TestHost.Await(ShopAdmin.CreateCategory(new JSONObject { { "category_id", id }, { "name", "Hats" } }));
        Assert.Equal("Hats", TestHost.Await(ShopAdmin.GetCategory(id)).Name);
        TestHost.Await(ShopAdmin.UpdateCategory(new JSONObject { { "category_id", id }, { "name", "Caps" } }));
        Assert.Equal("Caps", TestHost.Await(ShopAdmin.GetCategory(id)).Name);

        var prices = new JSONObject { { "soft", 40 } };
        TestHost.Await(ShopAdmin.CreateProduct(new JSONObject { { "category_id", id }, { "product_id", "cap" }, { "prices", prices } }, null));
        // The same prices object is changed and sent again, moving the soft price from 40 to 45.
        prices["soft"] = 45;
        TestHost.Await(ShopAdmin.UpdateProduct(new JSONObject { { "category_id", id }, { "product_id", "cap" }, { "prices", prices } }, null));
        var cap = TestHost.Await(ShopAdmin.GetProduct(id, "cap"));
        Assert.Equal(45, cap.GetPrice(CURRENCY.SOFT));
        // The product has no premium price, so reading it throws.
        Assert.ThrowsAny<Exception>(() => cap.GetPrice(CURRENCY.PREMIUM));

        Assert.NotNull(TestHost.Await(ShopAdmin.AddAsset(cap, "preview", "image", null)).GetAsset("preview"));
        // The update replaces the asset's source type, from image to video.
        Assert.Equal("video", (string)TestHost.Await(ShopAdmin.UpdateAsset(cap, "preview", "video", null)).GetAsset("preview").ToJSON()["source_type"]);
        Assert.Null(TestHost.Await(ShopAdmin.RemoveAsset(cap, "preview")).GetAsset("preview"));

        // Builds a pack in the "product_packs" category whose product id is the new category id,
        // holding quantity units of cap.
        Func<int, JSONObject> pack = quantity => new JSONObject { { "category_id", "product_packs" }, { "product_id", id },
            { "content", new JSONArray { new JSONObject { { "category_id", id }, { "product_id", "cap" }, { "quantity", quantity } } } } };
        Assert.Equal("cap", TestHost.Await(ShopAdmin.CreateProductPack(pack(2), null)).Content.Single().ProductId);
        Assert.Equal(3, TestHost.Await(ShopAdmin.UpdateProductPack(pack(3), null)).Content.Single().Quantity);
        // Read back from the catalogue, a product in the pack category comes back as a
        // ShopProductPack.
        Assert.Equal(3, ((ShopProductPack)TestHost.Await(ShopAdmin.GetProduct("product_packs", id))).Content.Single().Quantity);
        MemberController.LogOut();
    }

    [Fact]
    public void S25_PageTemplate_MenuGameEndGameHome()
    {
        TestHost.Fresh();
        var iap = UserDataSaver.AddModule<IapSave>("iap");
        var mopub = Node("MoPub");
        // The object stays inactive while the private fields are set through reflection, because
        // Unity runs a component's Awake only once its object is active. Activating it afterwards
        // starts the provider with those ids already in place.
        mopub.SetActive(false);
        var provider = mopub.AddComponent<MoPubProvider>();
        var ids = new PlateformIds();
        typeof(PlateformIds).GetField("isActive", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ids, true);
        typeof(MoPubProvider).GetField("android", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(provider, ids);
        mopub.SetActive(true);
        AdsCenter.Init();

        var pager = Node("Pages").AddComponent<PageManager>();
        pager.Menu = Add<MenuController>("Menu", pager);
        pager.Game = Add<GameController>("Game", pager);
        pager.EndGame = Add<EndGameController>("EndGame", pager);
        // Once the pages start, only the menu is left showing.
        Assert.True(TestHost.Run(() => !pager.Game.gameObject.activeSelf && !pager.EndGame.gameObject.activeSelf));
        Assert.Equal(PAGE_STATUS.MENU, pager.Status);

        // Home shows a ready interstitial, unless the NoAds module is set (round two).
        for (int round = 0; round < 2; round++)
        {
            pager.Menu.Play();
            Assert.True(TestHost.Run(() => pager.Status == PAGE_STATUS.GAME && pager.Game.gameObject.activeSelf && !pager.Menu.gameObject.activeSelf));
            pager.Game.StartLose();
            Assert.True(TestHost.Run(() => pager.Status == PAGE_STATUS.ENDGAME && pager.EndGame.gameObject.activeSelf && !pager.Game.gameObject.activeSelf));
            Assert.True(TestHost.Run(() => provider.IsInterstitialReady));
            // Round 0 leaves NoAds off, so Home shows the interstitial. Round 1 sets it, so no
            // second ad is logged.
            iap.NoAds = round == 1;
            pager.EndGame.Home();
            Assert.True(TestHost.Run(() => pager.Status == PAGE_STATUS.MENU && pager.Menu.gameObject.activeSelf && !pager.EndGame.gameObject.activeSelf));
            // The logs add up across both rounds, so a count of 1 after round two means that round
            // showed no ad.
            lock (TestHost.Logs)
                Assert.Equal(1, TestHost.Logs.Count(l => l.StartsWith("Analytics.CustomEvent PRINT_ADS") && l.Contains("Interstitial")));
        }
    }

    [Fact]
    public void S26_AchievementsUI_ListPopupAndSetter()
    {
        TestHost.Fresh();
        var popup = Add<CustomAchievementPopupComponent>("Popup");
        popup.Title = Add<Text>("Title", popup);
        popup.Description = Add<Text>("Description", popup);
        popup.CloseButton = Add<Button>("Close", popup);
        popup.ClaimButton = Add<Button>("Claim", popup);
        popup.RewardIcon = Add<Image>("Reward", popup);

        // Prefabs are kept under an inactive root so the templates themselves never start.
        var assets = Node("Prefabs"); // a prefab is an asset, not a live scene object: it never starts
        assets.SetActive(false);
        var prefab = Add<CustomAchievementComponent>("Entry", assets.transform);
        prefab.Name = Add<Text>("Name", prefab);
        prefab.ProgressBar = Node("Bar", prefab.gameObject);
        prefab.ProgressBar.AddComponent<ProgressBarComponent>().ProgressText = Add<Text>("Label", prefab.ProgressBar.transform);

        var list = Add<CustomAchievementsContainerComponent>("List");
        list.AchievementsContainer = Node("Content", list.gameObject);
        list.AchievementPrefab = prefab.gameObject;
        list.Popup = popup;

        var setterPrefab = Add<CustomAchievementSetterComponent>("Setter", assets.transform);
        setterPrefab.Name = Add<Text>("Name", setterPrefab);
        setterPrefab.ValueField = Add<InputField>("Value", setterPrefab);
        setterPrefab.SetButton = Add<Button>("Set", setterPrefab);
        var setters = Add<CustomAchievementsSetterContainerComponent>("Setters");
        setters.AchievementSettersContainer = Node("Content", setters.gameObject);
        setters.AchievementSetterPrefab = setterPrefab.gameObject;

        CustomAchievementComponent[] entries = null;
        // Waits for the three entries to be built and started. It also stores them in entries for
        // the lookups that follow.
        Func<bool> listed = () => (entries = list.AchievementsContainer.GetComponentsInChildren<CustomAchievementComponent>()).Length == 3
            && entries.All(e => e.GetComponent<Button>() != null); // each entry's Start adds its Button
        Assert.True(TestHost.Run(listed));
        var climber = entries.Single(e => e.Name.text == "Climber");
        // Nothing has been set yet, so progress reads 0 out of the threshold of 5.
        Assert.Equal("0 / 5", climber.ProgressBar.GetComponent<ProgressBarComponent>().ProgressText.text);

        climber.GetComponent<Button>().onClick.Invoke();
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("Clear 5 levels", popup.Description.text);
        popup.CloseButton.onClick.Invoke();
        Assert.False(popup.gameObject.activeSelf);

        CustomAchievementSetterComponent row = null;
        Assert.True(TestHost.Run(() => (row = setters.AchievementSettersContainer.GetComponentsInChildren<CustomAchievementSetterComponent>()
            .FirstOrDefault(s => s.Name.text == "Climber")) != null));
        StandIn.Step(1f / 60); // the row's Start adds its click listener
        row.ValueField.text = "5";
        row.SetButton.onClick.Invoke();
        var catalogue = TestHost.Await(AchievementsController.GetAll(false));
        // Setting 5 reaches the 5-level threshold once the update goes through.
        Assert.True(TestHost.Run(() => catalogue.Achievements[climber.Achievement.Id].GetNextThreshold().IsComplete));

        // Reopening the list shows the reached threshold, which the popup claims.
        list.Init();
        Assert.True(TestHost.Run(listed));
        climber = entries.Single(e => e.Name.text == "Climber");
        Assert.Equal("5 / 5", climber.ProgressBar.GetComponent<ProgressBarComponent>().ProgressText.text);
        climber.GetComponent<Button>().onClick.Invoke();
        // Claiming the reached threshold closes the popup.
        popup.ClaimButton.onClick.Invoke();
        Assert.True(TestHost.Run(() => !popup.gameObject.activeSelf));
    }

    [Fact]
    public void S27_InventoryUI_TileActivatesAndIsTheOnlySelected()
    {
        TestHost.Fresh();
        TestHost.Await(SDK.Init());
        // Buying shield gives it a quantity of 1, which its tile must show.
        TestHost.Await(ShopController.Buy(TestHost.Await(ShopController.GetProduct("boosters", "shield")), CURRENCY.SOFT));

        var shelves = Add<CustomInventoryShelvesComponent>("Inventory");
        // This template is a root object of its own, so the tile count under shelves below leaves
        // it out.
        var prefab = Add<CustomInventoryProductComponent>("Tile");
        prefab.ProductTitle = Add<TextMeshProUGUI>("Title", prefab);
        prefab.Amount = Add<TextMeshProUGUI>("Amount", prefab);
        prefab.ProductImage = Add<Image>("Image", prefab);
        prefab.ProductPlaceHolder = Add<Image>("PlaceHolder", prefab);
        prefab.Overlay = Add<Image>("Overlay", prefab);
        prefab.SelectedOverlay = Add<Image>("Selected", prefab);
        prefab.Badge = Node("Badge", prefab.gameObject);
        prefab.Master = shelves;

        var shelf = Add<CustomInventoryShelfComponent>("Boosters", shelves);
        shelf.ProductsContainer = Node("Content", shelf.gameObject);
        shelf.ProductPrefab = prefab.gameObject;
        shelf.CategoryNameView = Add<Text>("Name", shelf);
        shelf.Init("boosters");

        CustomInventoryProductComponent[] tiles = null;
        // Two tiles for the boosters category, built from the template.
        Assert.True(TestHost.Run(() => (tiles = shelves.GetComponentsInChildren<CustomInventoryProductComponent>()).Length == 2));
        Assert.Equal("Boosters", shelf.CategoryNameView.text);
        var slowmo = tiles.Single(t => t.ProductTitle.text == "slowmo");
        var shield = tiles.Single(t => t.ProductTitle.text == "shield");
        Assert.Equal("1", shield.Amount.text);

        // Clicking slowmo and then shield leaves only shield selected, and activates its product.
        slowmo.OnClick();
        shield.OnClick();
        Assert.True(shield.Selected && shield.SelectedOverlay.gameObject.activeSelf);
        Assert.False(slowmo.Selected || slowmo.SelectedOverlay.gameObject.activeSelf);
        Assert.True(shield.Product.Activated);
    }

    /// <summary>
    /// Fixed values of 3 out of 4, ratio 0.75, not complete.
    /// </summary>
    private class Progressor : IProgressor
    {
        public int Progress => 3;
        public int Max => 4;
        public float Ratio => 0.75f;
        public bool IsComplete => false;
    }

    [Fact]
    public void S28_ProgressBar_ShowsRatioAndLabel()
    {
        var bar = Add<ProgressBarComponent>("Bar");
        bar.ProgressContent = Add<Image>("Fill", bar);
        bar.ProgressText = Add<Text>("Label", bar);
        bar.Init(new Progressor());
        // The fill takes Ratio, and the label is written as "Progress / Max".
        Assert.Equal(0.75f, bar.ProgressContent.fillAmount);
        Assert.Equal("3 / 4", bar.ProgressText.text);
    }
}
