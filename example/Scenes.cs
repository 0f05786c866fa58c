// The game's scenes, built in code as Unity's player would load them from the scene files (which aren't
// here), registered in build order. Only data and the children that scripts reach by index are written out;
// Fill does the rest as Unity's loader leaves serialized fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds each game scene's object tree in code and registers the builders with Engine under their
/// scene names, in the order listed in Register. Small helpers create named objects, components,
/// buttons and text. Btn wires each click as a persistent listener that names its method by string.
/// Fill then completes the serialized fields a builder left null, so a builder assigns the fields
/// it cares about before calling Fill. Register stores the dedicated-server flag that Arena reads,
/// and the two layer numbers tie the colliders to the selector's masks.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Buildings, the shopkeeper and the exit sit on layer 8 and the ground on layer 9; the
    /// selector's masks are 1 &lt;&lt; 8 = 256 and 1 &lt;&lt; 9 = 512.
    /// </summary>
    const int BuildingsLayer = 8, GroundLayer = 9;
    /// <summary>
    /// Read by Arena when a scene is built, so Register has to run before any arena scene loads.
    /// </summary>
    static bool dedicatedServer;

    public static void Register(bool dedicatedServer = false)
    {
        Scenes.dedicatedServer = dedicatedServer;
        Engine.RegisterScene("Login", Login);
        Engine.RegisterScene("GameScene", GameScene);
        // Both minigame scenes come from Arena and differ only in the ranked flag.
        Engine.RegisterScene("Minigame", () => Arena(false));
        Engine.RegisterScene("MinigameMatchmaking", Matchmaking);
        Engine.RegisterScene("MinigameRanked", () => Arena(true));
        Engine.RegisterScene("Maintaince", Maintaince);
        Engine.RegisterScene("NoLogin", NoLogin);
        Engine.RegisterScene("Sandbox", Sandbox);
    }

    static BuildingData Building(string asset)
    {
        // Loads every asset under the Buildings folder on each call, casts each to BuildingData
        // and returns the one whose asset name matches; no match throws InvalidOperationException.
        return Resources.LoadAll("ScriptableObjects/Buildings").Cast<BuildingData>().First(b => b.name == asset);
    }
    /// <summary>
    /// The first asset in the Skins folder, loaded anew on each use.
    /// </summary>
    static SkinsData Skins { get { return (SkinsData)Resources.LoadAll("ScriptableObjects/Skins")[0]; } }

    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Keeps the new object's local position at zero under its parent; a null parent leaves it
        // at the scene root.
        go.transform.SetParent(parent, false);
        // Objects created inactive are skipped by Host.Find and Host.Screen until something
        // activates them.
        go.SetActive(active);
        return go;
    }
    static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Obj(name, parent, active).AddComponent<T>();
    }
    static Button Btn(Transform parent, string name, Object target = null, string method = null, params object[] args)
    {
        var b = Make<Button>(name, parent);
        // Without a target the button gets no listener, as with upgradeBtn, Equip and Buy.
        if (target != null) b.onClick.AddPersistentListener(target, method, args);
        return b;
    }
    static TMP_Text Tmp(Transform parent, string name, string text = "")
    {
        var t = Make<TMP_Text>(name, parent);
        t.text = text;
        return t;
    }
    static GameObject WithText(Transform parent, string name, bool active = true)
    {
        var go = Obj(name, parent, active);
        // Adds a single TMP text child named "amount" as the new object's first child.
        Tmp(go.transform, "amount");
        return go;
    }
    static Camera MainCamera(string name, Vector3 position, Vector3 angles)
    {
        var cam = Make<Camera>(name);
        // The tag lets Camera.main find this camera, which Host.Describe uses to place 3D
        // colliders on screen.
        cam.tag = "MainCamera";
        cam.transform.position = position;
        cam.transform.rotation = Quaternion.Euler(angles);
        return cam;
    }
    static GameObject[] Objs(Transform parent, params string[] names) { return names.Select(n => Obj(n, parent)).ToArray(); }
    static Vector3 V(float x, float y, float z = 0) { return new Vector3(x, y, z); }

    /// <summary>Each null serialized field as Unity's loader leaves it: an Object field gets a new child of its
    /// type named after the field (a script's filled in turn), a Sprite a placeholder of that name, a string "", a list or
    /// array an empty one, a [Serializable] class a new instance. Fields named in keepNull stay null.</summary>
    public static T Fill<T>(T c, params string[] keepNull) where T : Component
    {
        // Walks from the concrete type up to, but not including, MonoBehaviour or Component.
        // DeclaredOnly means each class's own fields, including a base class's private serialized
        // ones, are visited once.
        for (var type = c.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Skips readonly fields, non-public fields without SerializeField, fields that
                // already hold a value and fields named in keepNull. Values a builder assigned
                // before Fill are therefore kept.
                if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null || keepNull.Contains(f.Name)) continue;
                var ft = f.FieldType;
                object v = null;
                // Tests run in order: the Transform and MonoBehaviour checks come before the
                // general Component one. A "Button buyBtn" field gets a child "buyBtn" holding a
                // new Button, while a script-typed field gets a child script that is filled in
                // turn.
                if (ft == typeof(string)) v = "";
                else if (ft == typeof(Sprite)) v = Resources.GetSprite(f.Name);
                else if (ft == typeof(GameObject)) v = Obj(f.Name, c.transform);
                else if (typeof(Transform).IsAssignableFrom(ft)) v = Obj(f.Name, c.transform).transform;
                else if (typeof(MonoBehaviour).IsAssignableFrom(ft)) v = Fill(Obj(f.Name, c.transform).AddComponent(ft));
                else if (typeof(Component).IsAssignableFrom(ft)) v = Obj(f.Name, c.transform).AddComponent(ft);
                else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                else if (ft.IsDefined(typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                    v = Activator.CreateInstance(ft);
                // Fields matching no case, such as ScriptableObject references, stay null;
                // value-type fields never read as null and are not touched.
                if (v != null) f.SetValue(c, v);
            }
        return c;
    }

    // Scene 0 and NoLogin: the persistent object (loading screen, maintenance check, regions) and its region UI.
    static void Persistent(Transform canvas)
    {
        var go = Obj("Persistent");
        // Alpha 0 hides this root object and all it carries from Host.Screen, while its region UI
        // lives under the canvas and stays visible.
        go.AddComponent<CanvasGroup>().alpha = 0;
        Fill(go.AddComponent<LoadingScreen>());
        go.AddComponent<MaintainceChecker>();
        var regions = go.AddComponent<RegionManager>();
        var ui = Obj("Region", canvas).transform;
        // One server, "Local", whose ping text and select button sit under the Region object.
        regions.servers.Add(new RegionServerData
        {
            name = "Local", ip = "127.0.0.1", pingTxts = new[] { Tmp(ui, "LocalPing") }, btn_select = Btn(ui, "Local"),
        });
        regions.btn_auto = Btn(ui, "Auto");
        regions.selectedServerTxts = new[] { Tmp(ui, "SelectedRegion") };
    }

    static void Login()
    {
        Make<EventSystem>("EventSystem");
        var canvas = Obj("Canvas").transform;
        Persistent(canvas);
        var dialog = Obj("MessageDialog", canvas);
        dialog.AddComponent<CanvasGroup>();
        Fill(dialog.AddComponent<MessageDialog>());
        var login = Make<LoginManager>("Login", canvas);
        // Set before Fill, so Fill leaves it in place.
        login.defaultBuilding = Building("MainHall");
        Fill(login);
        var panels = Fill(Make<OtherUIbuttons>("Panels", canvas));
        // Re and AuthError are children Fill just created; they start hidden.
        panels.Re.SetActive(false);
        panels.AuthError.SetActive(false);
        Btn(canvas, "ForgotPassword", panels, "forgotPass");
        Btn(canvas, "AuthHelp", panels, "ErrorAuth");
        var helper = Make<SceneManagerHelper>("SceneManagerHelper", canvas);
        // The click calls the helper's LoadLevel with "NoLogin".
        Btn(canvas, "QuickPlay", helper, "LoadLevel", "NoLogin");
        Btn(canvas, "Quit", helper, "CloseGame");
    }

    static void GameScene()
    {
        Make<EventSystem>("EventSystem");
        // Camera 30 units up and 30 back, pitched 45 degrees down toward the origin.
        var cam = MainCamera("Main Camera", V(0, 30, -30), V(45, 0));
        cam.gameObject.AddComponent<CameraFrameRate>();
        var canvas = Obj("Canvas").transform;

        // The base: ground, buildings (the gold mine is bought in the shop), the main hall's interior.
        var ground = Make<BoxCollider>("Ground");
        ground.gameObject.layer = GroundLayer;
        // A thin 200 by 200 slab whose top face lies at y = 0 (centre -0.05, height 0.1).
        ground.size = V(200, 0.1f, 200);
        ground.center = V(0, -0.05f, 0);
        var world = Obj("World").transform;
        // Names each building after its data's buildingName, not the asset name. Each gets a 4 by
        // 4 collider that rises from y = 0 to 2 and an Outline child.
        Building MakeBuilding(string asset, Vector3 position, bool active)
        {
            var data = Building(asset);
            var go = Obj(data.buildingName, world, active);
            go.layer = BuildingsLayer;
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider>();
            box.center = V(0, 1, 0);
            box.size = V(4, 2, 4);
            Make<Outline>("Outline", go.transform);
            var b = go.AddComponent<Building>();
            b.buildingData = data;
            return b;
        }
        var manager = Make<BuildingManager>("BuildingManager");
        // The gold mine starts inactive until bought.
        manager.buildings = new[]
        {
            MakeBuilding("MainHall", V(0, 0, 0), true), MakeBuilding("MetalMine", V(10, 0, 0), true),
            MakeBuilding("RocketRepair", V(-10, 0, 0), true), MakeBuilding("GoldMine", V(0, 0, 10), false),
        };

        var input = Obj("WorldInput", canvas);
        input.AddComponent<EventTrigger>();
        var selector = input.AddComponent<WorldItemSelector>();
        selector.layerMask = 1 << BuildingsLayer;
        selector.gndMask = 1 << GroundLayer;
        var cameras = input.AddComponent<CameraManager>();
        cameras.cam = cam.transform;
        cameras.sensitivity = 0.05f;
        // The hall view point at (0, 2, 92) sits 8 units in front of the interior, which is placed
        // at z = 100 further down.
        cameras.mainHallTarget = Obj("HallView").transform;
        cameras.mainHallTarget.position = V(0, 2, 92);
        cameras.mainHallInterior = Obj("MainHallInterior", null, false);
        cameras.leaveHallBtn = Btn(canvas, "LeaveHall", cameras, "LeaveMainHall").gameObject;
        cameras.leaveHallBtn.SetActive(false);
        var enterHall = Btn(canvas, "EnterHall", cameras, "JoinMainHall").gameObject;
        // Entering hides the EnterHall button and leaving shows it again; each button calls the
        // camera method first and then SetActive.
        enterHall.GetComponent<Button>().onClick.AddPersistentListener(enterHall, "SetActive", false);
        cameras.leaveHallBtn.GetComponent<Button>().onClick.AddPersistentListener(enterHall, "SetActive", true);

        var hud = Make<GameManager>("HUD", canvas);
        var h = hud.transform;
        // HUD fields are assigned before Fill so it keeps them and creates only the rest.
        hud.usernameTxts = new[] { Tmp(h, "username") };
        hud.coinsTxt = new[] { Tmp(h, "coins") };
        hud.gemsTxt = new[] { Tmp(h, "gems") };
        hud.trophiesTxts = new[] { Tmp(h, "trophies") };
        hud.levelTxts = new[] { Tmp(h, "level") };
        hud.levelSliders = new[] { Make<Slider>("levelSlider", h) };
        hud.levelProgressTxts = new[] { Tmp(h, "xp") };
        hud.profilePopup = Obj("Profile", h, false);
        var profile = hud.profilePopup.transform;
        hud.mostTimeTxts = new[] { Tmp(profile, "mostTime") };
        hud.doubleKillsTxt = Tmp(profile, "doubleKills");
        hud.tripleKillsTxt = Tmp(profile, "tripleKills");
        hud.quadKillsTxt = Tmp(profile, "quadKills");
        hud.pentaKillsTxt = Tmp(profile, "pentaKills");
        Btn(profile, "CloseProfile", hud.profilePopup, "SetActive", false);
        hud.networkErrorPopup = Obj("NetworkError", h, false);
        Fill(hud);
        Btn(h, "Play", hud, "LoadMinigame");
        Btn(h, "Ranked", hud, "LoadRanked");
        var profileMenu = Make<ProfileMenu>("ProfileMenu", h);
        // One click runs profileMenuOpen and then shows the profile popup.
        Btn(h, "ProfileBtn", profileMenu, "profileMenuOpen").onClick.AddPersistentListener(hud.profilePopup, "SetActive", true);
        var currencies = Make<CurrenciesAnim>("Currencies", h);
        currencies.anim = currencies.gameObject.AddComponent<Animator>();
        Btn(h, "CurrenciesBtn", currencies, "OpenCurrencyMenu");

        // Coin and gem shop, building shop
        var shop = Make<ShopScript>("Shop", canvas);
        shop.CoinMenu = Obj("CoinMenu", shop.transform, false);
        shop.GemsMenu = Obj("GemsMenu", shop.transform, false);
        shop.BuildMenu = Obj("BuildMenu", shop.transform, false);
        Btn(h, "Button_Shop", shop, "openShop");
        Btn(shop.CoinMenu.transform, "Gem", shop, "openShop");
        Btn(shop.GemsMenu.transform, "Coin", shop, "openShop");
        // Four coin packs pass their indexes 0 to 3 to OnClickBuyCoins.
        for (int i = 0; i < 4; i++) Btn(shop.CoinMenu.transform, "Pack" + i, shop, "OnClickBuyCoins", i);
        Btn(shop.GemsMenu.transform, "FreeGems", shop, "CheatGems");
        Btn(shop.CoinMenu.transform, "CloseCoins", shop, "closeShop");
        Btn(shop.GemsMenu.transform, "CloseGems", shop, "closeShop");
        Btn(h, "BuildShop", shop, "openBuildingShop");
        Btn(shop.BuildMenu.transform, "CloseBuild", shop, "closeBuildingShop");
        foreach (var asset in new[] { "MetalMine", "GoldMine", "RocketRepair" })
        {
            var buy = Make<ShopBuildingButton>("Buy" + asset, shop.BuildMenu.transform);
            buy.buildingData = Building(asset);
            buy.btn = buy.gameObject.AddComponent<Button>();
            // Each building's buy button hands that building's data to the building manager.
            buy.btn.onClick.AddPersistentListener(manager, "OnClickBuyBuilding", buy.buildingData);
            buy.txt = Tmp(buy.transform, "price");
        }

        // Selected building: info, upgrade, collect, rocket repair
        var menu = Make<SelectedItemMenu>("SelectedItemMenu", canvas);
        menu.mainHall = Building("MainHall");
        menu.rocketRepair = Building("RocketRepair");
        menu.upgradeMenu = Obj("upgradeMenu", menu.transform, false);
        var um = menu.upgradeMenu.transform;
        menu.upgrade_buildingName = Tmp(um, "upgrade_buildingName");
        menu.upgrade_tierIndicators = Objs(um, "Tier1", "Tier2", "Tier3");
        menu.upgrade_statParent = Obj("Stats", um).transform;
        // Three stat slots, each with name, value and icon children in that order.
        for (int i = 1; i <= 3; i++)
        {
            var slot = Obj("Stat" + i, menu.upgrade_statParent).transform;
            Tmp(slot, "name");
            Tmp(slot, "value");
            Make<Image>("icon", slot);
        }
        menu.upgradeBtn = Btn(um, "upgradeBtn");
        Tmp(menu.upgradeBtn.transform, "price");
        Btn(um, "CloseUpgrade", menu.upgradeMenu, "SetActive", false);
        menu.infoMenu = Obj("infoMenu", menu.transform, false);
        var im = menu.infoMenu.transform;
        menu.buildingName = Tmp(im, "buildingName");
        menu.tierIndicators = Objs(im, "Tier1", "Tier2", "Tier3");
        menu.descriptionTxt = Tmp(im, "description");
        Btn(im, "CloseInfo", menu.infoMenu, "SetActive", false);
        menu.collectBtn = Make<CollectBtn>("collectBtn", menu.transform, false);
        menu.collectBtn.btn = menu.collectBtn.gameObject.AddComponent<Button>();
        menu.collectBtn.txt = Tmp(menu.collectBtn.transform, "amount");
        Fill(menu);
        // These buttons exist only once Fill has created them, so hiding them has to come after
        // Fill.
        menu.upgradeMenuBtn.gameObject.SetActive(false);
        menu.infoBtn.gameObject.SetActive(false);
        menu.repairRocketsBtn.gameObject.SetActive(false);

        // Skin shop (opened by the rocket repair)
        var skins = Make<SkinShopManager>("SkinShop", canvas);
        skins.skinsData = Skins;
        skins.popup = Obj("SkinShopPopup", skins.transform, false);
        var pop = skins.popup.transform;
        skins.listItemsParent = Obj("List", pop).transform;
        skins.btn_Equip = Btn(pop, "Equip");
        skins.btn_Buy = Btn(pop, "Buy");
        Tmp(skins.btn_Buy.transform, "price");
        Btn(pop, "CloseSkins", skins.popup, "SetActive", false);
        var skinItem = Make<SkinShopItem>("SkinItem");
        skinItem.spaceshipImg = Make<Image>("ship", skinItem.transform);
        skinItem.banners = Objs(skinItem.transform, "Base", "Rare", "Legendary");
        skinItem.frame = Make<Image>("frame", skinItem.transform);
        skinItem.notPurchasedIndicator = Obj("NotPurchased", skinItem.transform);
        skinItem.gameObject.AddComponent<Button>().onClick.AddPersistentListener(skinItem, "OnClick");
        // Fill runs before Engine.Prefab so the skin item is complete, children included, when it
        // becomes the list prefab.
        skins.listItemPrefab = Engine.Prefab(Fill(skinItem).gameObject);

        // XP pass (rewards by level) and level pass
        var xp = Make<XpPass>("XpPass", canvas, false);
        // Rewards are listed at levels 5, 2 and 3, in that order.
        xp.rewards = new[]
        {
            new XpPassReward { level = 5, rewardType = XpRewardType.Chest, amount = 1 },
            new XpPassReward { level = 2, rewardType = XpRewardType.Gold, amount = 1000 },
            new XpPassReward { level = 3, rewardType = XpRewardType.Gems, amount = 50 },
        };
        xp.xpLevelPointsParent = Obj("LevelPoints", xp.transform).transform;
        xp.rewardCardsParent = Obj("Rewards", xp.transform).transform;
        var point = Make<Image>("LevelPoint", xp.xpLevelPointsParent);
        Tmp(point.transform, "level");
        // The level point and reward card templates stay in place under their parents and serve as
        // prefabs without Engine.Prefab.
        xp.xpLevelPointPrefab = point.gameObject;
        var card = Make<Button>("RewardCard", xp.rewardCardsParent).transform;
        Tmp(card, "amount");
        Make<Image>("icon", card);
        Obj("frame", card);
        Obj("collected", card, false);
        xp.rewardCardPrefab = card.gameObject;
        Fill(xp);
        Btn(h, "XpPassBtn", xp, "Show");
        Btn(xp.transform, "CloseXpPass", xp, "Hide");

        var pass = Make<ExpPass>("ExpPass", canvas, false);
        pass.itemsParent = Obj("Items", pass.transform).transform;
        for (int i = 1; i <= 3; i++)
        {
            var item = Obj("Pass" + i, pass.itemsParent).transform;
            Make<Image>("icon", item);
            Tmp(item, "title");
            Tmp(Make<Slider>("progress", item).transform, "progressTxt");
            Btn(item, "collect");
        }
        // The three Pass children in index order.
        pass.items = Enumerable.Range(0, 3).Select(pass.itemsParent.GetChild).ToArray();
        Btn(h, "ExpPassBtn", pass.gameObject, "SetActive", true);
        Btn(pass.transform, "CloseExpPass", pass.gameObject, "SetActive", false);

        var chest = Make<ChestOpener>("ChestOpener", canvas);
        chest.skins = Skins;
        chest.chestOpenPopup = Obj("ChestPopup", chest.transform, false);
        var cp = chest.chestOpenPopup.transform;
        chest.chestAnim = Make<Animator>("chest", cp);
        chest.goldDrop = WithText(cp, "goldDrop");
        chest.gemsDrop = WithText(cp, "gemsDrop");
        chest.skinDrop = WithText(cp, "skinDrop");
        Make<Image>("skin", chest.skinDrop.transform);
        chest.skinBgParticle = Make<ParticleSystem>("skinBg", chest.skinDrop.transform);
        chest.okButton = Btn(cp, "OK", chest.chestOpenPopup, "SetActive", false).gameObject;

        // Trades: the market, selling an item, the item shop; the global leaderboard
        var trade = Make<TradeMenu>("TradeMenu", canvas, false);
        trade.tradeListParent = Obj("Trades", trade.transform).transform;
        var entry = Make<Image>("TradeEntry");
        entry.gameObject.AddComponent<Button>();
        Make<Image>("item", entry.transform);
        Tmp(entry.transform, "name");
        trade.tradeListItem = Engine.Prefab(entry.gameObject);
        trade.refreshIndicator = Btn(trade.transform, "Refresh");
        // The refresh indicator turns -5 about z.
        trade.refreshIndicator.gameObject.AddComponent<Rotator>().rotationVector = V(0, 0, -5);
        trade.coinsItem = WithText(trade.transform, "coinsItem");
        trade.gemsItem = WithText(trade.transform, "gemsItem");
        trade.metalsItem = WithText(trade.transform, "metalsItem");
        trade.oxygenItem = WithText(trade.transform, "oxygenItem");
        // selectedTrade is kept null rather than filled.
        Fill(trade, "selectedTrade");
        Btn(h, "TradesBtn", trade, "Show");
        Btn(trade.transform, "CloseTrades", trade, "Close");

        var sell = Make<SellMenu>("SellMenu", canvas, false);
        sell.inventoryParent = Obj("Inventory", sell.transform).transform;
        // Six inventory slots, each a button with an "img" child.
        for (int i = 1; i <= 6; i++) Make<Image>("img", Btn(sell.inventoryParent, "Slot" + i).transform);
        sell.resourceIconsParent = Obj("YourRequest", sell.transform).transform;
        for (int i = 1; i <= 4; i++)
        {
            // Each of the four request slots opens the amount setter.
            var slot = Btn(sell.resourceIconsParent, "Request" + i, sell, "ShowMaterialAmountSetter").transform;
            Make<Image>("icon", slot);
            Tmp(slot, "amount");
        }
        sell.yourReqPopup = Obj("yourReqPopup", sell.transform, false);
        var req = sell.yourReqPopup.transform;
        sell.coinsInput = Make<TMP_InputField>("coinsInput", req);
        sell.gemsInput = Make<TMP_InputField>("gemsInput", req);
        sell.oxygenInput = Make<TMP_InputField>("oxygenInput", req);
        sell.metalInput = Make<TMP_InputField>("metalInput", req);
        Btn(req, "Set", sell, "OnSetClicked");
        sell.sellBtn = Btn(sell.transform, "sellBtn", sell, "Sell");
        Fill(sell);
        Btn(h, "SellBtn", sell, "OpenSellMenu");
        Btn(sell.transform, "CloseSell", sell, "CloseSellMenu");

        var itemShop = Make<ItemShop>("ItemShop", canvas, false);
        foreach (InventoryItem item in Resources.LoadAll("ScriptableObjects/ShopItems"))
        {
            // ??= assigns only while the field is null, so the first shop item becomes the
            // selection; every item gets a button named after its asset that selects it.
            itemShop.selectedItem ??= item;
            Btn(itemShop.transform, item.name, itemShop, "SelectShopItem", item);
        }
        itemShop.buyBtn = Btn(itemShop.transform, "buyBtn", itemShop, "BuySelected");
        Fill(itemShop);
        Btn(h, "ItemShopBtn", itemShop.gameObject, "SetActive", true);
        Btn(itemShop.transform, "CloseItemShop", itemShop.gameObject, "SetActive", false);

        var leaderboard = Make<GlobalLeaderboard>("GlobalLeaderboard", canvas, false);
        leaderboard.leaderboardItemsParent = Obj("Rows", leaderboard.transform).transform;
        leaderboard.template = Make<LeaderboardItem>("Row", leaderboard.leaderboardItemsParent);
        // Sprites for the first three places, in order.
        leaderboard.template.specialPlaces = new[] { Resources.GetSprite("first"), Resources.GetSprite("second"), Resources.GetSprite("third") };
        Fill(leaderboard.template);
        Btn(h, "LeaderboardBtn", leaderboard, "Show");
        Btn(leaderboard.transform, "CloseLeaderboard", leaderboard.gameObject, "SetActive", false);

        // Inside the main hall: a shopkeeper who opens the item shop, and a way out.
        var hall = cameras.mainHallInterior.transform;
        hall.position = V(0, 0, 100);
        var keeper = Make<BoxCollider>("Shopkeeper", hall);
        keeper.gameObject.layer = BuildingsLayer;
        keeper.transform.localPosition = V(-2, 1, 0);
        var human = keeper.gameObject.AddComponent<HumanInteractor>();
        human.showingObjects = new[] { Obj("Greeting", keeper.transform, false) };
        // Fresh events mean these listeners are the only ones they hold.
        human.OnInteraction = new UnityEngine.Events.UnityEvent();
        human.OnInteraction.AddPersistentListener(itemShop.gameObject, "SetActive", true);
        human.OnClose = new UnityEngine.Events.UnityEvent();
        human.OnClose.AddPersistentListener(itemShop.gameObject, "SetActive", false);
        var door = Make<BoxCollider>("Exit", hall);
        door.gameObject.layer = BuildingsLayer;
        door.transform.localPosition = V(2, 1, 0);
        door.gameObject.AddComponent<WorldspaceButton>().OnClick = new UnityEngine.Events.UnityEvent();
        door.GetComponent<WorldspaceButton>().OnClick.AddPersistentListener(cameras, "LeaveMainHall");
        // The exit both leaves the hall and shows EnterHall again.
        door.GetComponent<WorldspaceButton>().OnClick.AddPersistentListener(enterHall, "SetActive", true);
    }

    // Minigame and MinigameRanked: the arena with networking, pickups, the HUD and the ship prefab.
    static void Arena(bool ranked)
    {
        Make<EventSystem>("EventSystem");
        var cam = MainCamera("Main Camera", V(0, 0, -10), Vector3.zero);
        // Orthographic camera 10 units back along z, looking at the 2D arena.
        cam.orthographic = true;
        var follower = cam.gameObject.AddComponent<CameraFollower>();
        follower.smoothness = 5;

        var network = Make<NetworkManager>("NetworkManager");
        network.playerPrefab = Ship();
        var transport = network.gameObject.AddComponent<kcp2k.KcpTransport>();
        // startPositions is static, so it is cleared first; otherwise each arena load would add
        // two more start points. Start1 is at the origin and Start2 at (-5, 3), turned -90 degrees
        // about z.
        NetworkManager.startPositions.Clear();
        NetworkManager.startPositions.Add(Obj("Start1").transform);
        var start2 = Obj("Start2").transform;
        start2.position = V(-5, 3);
        start2.rotation = Quaternion.Euler(0, 0, -90);
        NetworkManager.startPositions.Add(start2);
        var connect = Make<AutoConnect>("AutoConnect");
        connect.isRanked = ranked;
        // Only a ranked arena on a dedicated server runs without a client: --server with
        // MinigameRanked gives false, and the unranked arena is a client in every case.
        connect.isClient = !(ranked && dedicatedServer);
        connect.transport = transport;

        var canvas = Obj("Canvas").transform;
        var game = Make<MinigameManager>("MinigameManager");
        game.isRanked = ranked;
        game.mapRadius = 50;
        game.maxMoons = 5;
        game.maxStars = 20;
        game.pickupItemsParent = Obj("Pickups").transform;
        game.moon = Pickup("Moon", PickupItem.PickupType.Moon);
        game.star = Pickup("Star", PickupItem.PickupType.Star);
        // The waiting screen starts visible only in ranked play.
        game.waitingScreen = Obj("WaitingForPlayers", canvas, ranked);
        game.loadingScreen = Obj("loadingScreen", canvas, false);
        game.metalTxt = Tmp(canvas, "metal");

        var holder = Make<SceneDataHolder>("HUD", canvas);
        holder.deadScreen = Obj("DeadScreen", holder.transform, false);
        var dead = holder.deadScreen.transform;
        holder.xpEarnings = WithText(dead, "xpEarnings");
        holder.metalEarnings = WithText(dead, "metalEarnings");
        holder.survivalTimeTxt = Tmp(dead, "survivalTime");
        holder.mostTimeTxt = Tmp(dead, "mostTime");
        Btn(dead, "Restart", game, "Restart");
        Btn(dead, "BackToBase", game, "BackToBase");
        holder.boostBtn = Make<EventTrigger>("boostBtn", holder.transform, false);
        Fill(holder);

        var joystick = Make<Joystick>("Joystick", canvas);
        joystick.joyBG = (RectTransform)Obj("joyBG", joystick.transform, false).transform;
        joystick.joyStick = (RectTransform)Obj("joyStick", joystick.joyBG, false).transform;

        var board = Make<Leaderboard>("Leaderboard", canvas);
        board.isRanked = ranked;
        // Rows Row1 to Row5, each a Text with a "score" Text child.
        board.leaderboardItems = Enumerable.Range(1, 5).Select(i =>
        {
            var row = Make<Text>("Row" + i, board.transform);
            Make<Text>("score", row.transform);
            return row;
        }).ToArray();

        var feed = Make<KillfeedMgr>("Killfeed", canvas);
        feed.entryParent = feed.transform;
        var entry = Make<KillFeedEntry>("KillfeedEntry");
        entry.txt = entry.gameObject.AddComponent<Text>();
        feed.prefab = Engine.Prefab(entry.gameObject);

        var kills = Make<KillText>("KillText", canvas);
        kills.anim = kills.gameObject.AddComponent<Animator>();
        // Kill sprites in the order double, triple, quad, penta.
        kills.sprites = new[] { "double", "triple", "quad", "penta" }.Select(Resources.GetSprite).ToArray();
        Fill(kills);
        Fill(Make<FPSCounter>("FPS", canvas));
        // The ranked arena gets no play-again or back menu.
        if (ranked) return;
        var menu = Make<MinigameMenu>("MinigameMenu", canvas);
        Btn(menu.transform, "PlayAgain", menu, "OnPlay");
        Btn(menu.transform, "Back", menu, "OnBack");
    }

    static GameObject Ship()
    {
        // The ship's root carries a 2D circle collider, so Host.Screen shows its position.
        var ship = Make<CircleCollider2D>("Spaceship");
        var go = ship.gameObject;
        var trail = go.AddComponent<TrailRenderer>();
        trail.time = 1;
        var trails = go.AddComponent<TrailMgr>();
        var controller = go.AddComponent<SpaceshipController>();
        controller.skins = Skins;
        controller.playerImg = Make<SpriteRenderer>("Sprite", go.transform);
        controller.pnameTxt = Make<Text>("pname", go.transform);
        controller.body = go.transform;
        controller.trailMgr = trails;
        controller.trailTime = 1;
        // joystick stays null; Fill would otherwise give the ship its own Joystick child.
        Fill(controller, "joystick");
        // The controller and trail manager reference each other; the manager's fields are set
        // before its Fill.
        trails.controller = controller;
        trails.trail = trail;
        trails.trailPoolParent = Obj("TrailColliders", go.transform).transform;
        var collider = Make<TrailCollider>("TrailCollider");
        collider.radius = 0.3f;
        // Each trail collider prefab has a radius of 0.3.
        trails.trailColliderObj = Engine.Prefab(collider.gameObject);
        Fill(trails);
        var network = go.AddComponent<NetworkTrail>();
        network.trail = trail;
        network.line = Make<LineRenderer>("Line", go.transform);
        Fill(network);
        go.AddComponent<NetPlayer>().localPlayerController = controller;
        go.AddComponent<PositionUnitTest>();
        // The finished ship becomes the prefab used as the network player prefab.
        return Engine.Prefab(go);
    }

    static GameObject Pickup(string name, PickupItem.PickupType type)
    {
        var pickup = Make<PickupItem>(name);
        pickup.type = type;
        // Each pickup prefab carries only its type.
        return Engine.Prefab(pickup.gameObject);
    }

    static void Matchmaking()
    {
        Make<EventSystem>("EventSystem");
        Fill(Make<MatchMaker>("MatchMaker", Obj("Canvas").transform));
    }

    static void Maintaince()
    {
        Tmp(Obj("Canvas").transform, "Message", "Servers are under maintenance. Please come back later.");
    }

    static void NoLogin()
    {
        Make<EventSystem>("EventSystem");
        var canvas = Obj("Canvas").transform;
        Persistent(canvas);
        var screen = Make<NoLoginScreen>("NoLoginScreen", canvas);
        // The no-login screen's scene name is "Minigame".
        screen.sceneName = "Minigame";
        Fill(screen);
    }

    // What no game scene uses: camera cycling and mouse look, grab and place, drag and drop, the mine timer,
    // the gem price check, the mesh optimiser.
    static void Sandbox()
    {
        Make<EventSystem>("EventSystem");
        var first = MainCamera("Camera1", V(0, 5, -10), V(20, 0));
        // A second camera 15 units up looking straight down; both cameras carry the MainCamera
        // tag, and CameraControl receives them in this order.
        var second = MainCamera("Camera2", V(0, 15, 0), V(90, 0));
        second.gameObject.AddComponent<MoveCamera>();
        Make<CameraControl>("CameraControl").cameras = new[] { first, second };
        Make<Grabber>("Grabber");
        var cube = Make<BoxCollider>("Cube");
        // The "Drag" tag marks the cube for grabbing, while DragCube uses DragAndDrop instead.
        cube.tag = "Drag";
        cube.transform.position = V(-2, 0.5f, 0);
        var dragged = Make<BoxCollider>("DragCube");
        dragged.transform.position = V(2, 0.5f, 0);
        dragged.gameObject.AddComponent<DragAndDrop>();
        var mesh = Make<MeshFilter>("Mesh");
        // The optimiser gets an empty mesh to work on.
        mesh.sharedMesh = new Mesh();
        mesh.gameObject.AddComponent<OptimizeMesh>();

        var canvas = Obj("Canvas").transform;
        var mine = Make<MineScript>("Mine", canvas);
        // Mine texts start at "0" and the price texts at "50" and "200".
        mine.gold = Tmp(mine.transform, "gold", "0");
        mine.txt = Tmp(mine.transform, "total", "0");
        Btn(mine.transform, "CollectGold", mine, "CollectGold");
        var price = Make<GetPrice>("GetPrice", canvas);
        price.mytext = Tmp(price.transform, "price", "50");
        price.gemsText = Tmp(price.transform, "gems", "200");
        Btn(price.transform, "Buy", price, "getPrice");
    }
}
