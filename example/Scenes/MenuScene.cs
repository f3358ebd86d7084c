/*
 * Builds the Menu scene: the main camera and light, the game manager with music and fade, the 3D
 * garage with the depot's hidden mod objects, the shared dialogs, and seventeen sheets, each an
 * object with one panel child. The sheets are all made before any is linked, because links and
 * shared panels refer to sheets created later. Shop-aware sheets get their funds and purchase
 * widgets before their next and back buttons. GarageSheets.Build runs last, once the camera it
 * reparents exists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene Menu: the garage with the vehicle, the fire depot behind it, and the menu's sheets,
/// each button wired to its handler by name.
/// </summary>
public static class MenuScene
{
	/// <summary>
	/// Colours for selected and unselected toggles on the options and controls sheets, and for the
	/// shop's centred item.
	/// </summary>
	static readonly Color Selected = Color.green, DeSelected = Color.white;

	public static void Build()
	{
		// Camera.main finds this camera by its tag, which GarageSheets.Build relies on.
		B.Add<Camera>(B.Obj("Main Camera"), c => c.tag = "MainCamera");
		Light sun = B.Child<Light>(null, "Directional Light");

		GameObject gm = B.Obj("_GameManager_");
		AudioSource music = B.Add<AudioSource>(gm);
		// Disabled until played; the exit and load sheets share it to fade the music.
		TweenVolume fade = B.Tween<TweenVolume>(gm, 1f);
		MenuGameManager mgm = B.Add<MenuGameManager>(gm, m =>
		{
			m.GameDataPrefab = Prefabs.GameData;
			m.MainLight = sun;
			m.MenuAudio = music;
			m.RadioChatter = B.Child<AudioSource>(gm.transform, "RadioChatter");
		});

		Transform garage3d = B.Obj("Garage").transform;
		Transform spawn = B.Obj("VehicleSpawn", garage3d).transform;
		DepotConfigurator depot = B.Child<DepotConfigurator>(garage3d, "Depot", d =>
		{
			var mods = new List<GameObject>();
			foreach (int id in new[] { 9001, 9002, 9003 })
			{
				// Each mod object starts hidden and is tagged with the id that the game data's
				// depot mods and the garage's depot toggles use.
				GameObject mod = B.Obj("Mod" + id, d.transform, false);
				B.Tag(mod, id);
				mods.Add(mod);
			}
			d.Mods = mods.ToArray();
			d.Sounds = new[] { B.Child<AudioSource>(d.transform, "Furnace") };
		});

		Transform ui = B.Obj("UI").transform;
		MenuSheetManager msm = B.Child<MenuSheetManager>(ui, "SheetManager", m =>
		{
			m.Overlay = B.Tween<TweenAlpha>(B.Child<UISprite>(m.transform, "Overlay").gameObject);
			m.BlackOverlay = B.Tween<TweenAlpha>(B.Child<UISprite>(m.transform, "BlackOverlay").gameObject);
			// Both overlays fade towards full opacity once played.
			m.Overlay.to = m.BlackOverlay.to = 1f;
			m.Notification = B.Child<SSNotification>(m.transform, "Notification", n => n.Text = B.Label(n.transform, "Text"));
			// Only the text child is hidden; the notification object itself stays active.
			m.Notification.Text.gameObject.SetActive(false);
		});
		mgm.SheetManager = msm;
		Messages(ui);

		Transform sheets = B.Obj("Sheets", ui).transform;
		mgm.Sheets = sheets.gameObject;

		AddFundsUI addFunds = AddFunds(ui);
		OfferUI offer = B.Child<OfferUI>(ui, "Offer", o =>
		{
			o.Description = B.Label(o.transform, "Description");
			B.Tween<TweenAlpha>(o.gameObject);
			B.Button(o.transform, "Ok", o, "OnOk", "好");
			B.Button(o.transform, "Cancel", o, "OnCancel", "取消");
		});
		offer.gameObject.SetActive(false);
		mgm.Offer = offer;
		Transform offers = B.Obj("Offers", ui).transform;
		// Tags 1 and 3 carry each button's offer type; both buttons start hidden.
		mgm.OfferBtns = new[] { OfferButton(offers, "OfferFunds", 1, mgm), OfferButton(offers, "OfferWash", 3, mgm) };

		// The sheets, then their links to each other.
		WelcomeSheet welcome = Sheet<WelcomeSheet>(sheets, "Welcome");
		OptionsSheet options = Sheet<OptionsSheet>(sheets, "Options");
		AdvOptionsSheet adv = Sheet<AdvOptionsSheet>(sheets, "AdvOptions");
		BonusSheet bonus = Sheet<BonusSheet>(sheets, "Bonus");
		ExitGameSheet exit = Sheet<ExitGameSheet>(sheets, "ExitGame");
		LoadLevelSheet load = Sheet<LoadLevelSheet>(sheets, "LoadLevel");
		ControlsSheet controls = Sheet<ControlsSheet>(sheets, "Controls");
		ShopSheet shop = Sheet<ShopSheet>(sheets, "Shop");
		GarageSheet garage = Sheet<GarageSheet>(sheets, "GarageMenu");
		VehiclesSheet vehicles = Sheet<VehiclesSheet>(sheets, "Vehicles");
		PaintsSheet paints = Sheet<PaintsSheet>(sheets, "Paints");
		PumpSheet pumps = Sheet<PumpSheet>(sheets, "Pumps");
		UpgradeSheet upgrades = Sheet<UpgradeSheet>(sheets, "Upgrades");
		DepotSheet depotSheet = Sheet<DepotSheet>(sheets, "DepotMods");
		WheelsSheet wheels = Sheet<WheelsSheet>(sheets, "Wheels");
		AccessoriesSheet accessories = Sheet<AccessoriesSheet>(sheets, "Accessories");
		AccessorySheet accessory = Sheet<AccessorySheet>(sheets, "Accessory");
		mgm.WelcomeSheet = welcome;
		mgm.GarageSheet = garage;

		// Link adds a Next or Back button only for a non-null neighbour, so the bonus, controls,
		// shop and garage sub-sheets get a Back button alone.
		Link(welcome, garage, options);
		B.Button(Panel(welcome), "Exit", welcome, "OnExitGame", "退出");
		welcome.ExitGame = exit;
		Link(options, adv, welcome);
		Link(adv, bonus, options);
		adv.ExitGame = exit;
		Link(bonus, null, adv);
		Link(controls, null, garage);

		// Shared runs before Link for these sheets, so their funds and purchase widgets come
		// before Next and Back in each panel.
		foreach (SSMenuSheet s in new SSMenuSheet[] { garage, vehicles, paints, pumps, upgrades, depotSheet, wheels, accessories, accessory, shop })
			Shared(s, shop, addFunds);
		Link(garage, controls, welcome);
		foreach (SSMenuSheet s in new SSMenuSheet[] { vehicles, paints, pumps, upgrades, depotSheet, wheels, accessories })
			Link(s, null, garage);
		Link(accessory, null, accessories);
		Link(shop, null, garage);

		Options(options, depot);
		AdvOptions(adv, sun);
		Bonus(bonus);
		// The exit and load sheets share the music fade and the depot configurator.
		exit.MenuVolume = load.MenuVolume = fade;
		exit.DepConf = load.DepConf = depot;
		Controls(controls, load);
		Shop(shop);
		GarageSheets.Build(garage, vehicles, paints, pumps, upgrades, depotSheet, wheels, accessories, accessory, spawn, depot);
	}

	public static T Sheet<T>(Transform sheets, string name) where T : MenuSheet
	{
		GameObject go = B.Obj(name, sheets);
		GameObject panel = B.Obj("Panel", go.transform);
		B.Add<UIPanel>(panel);
		// Objs holds the single panel, which Panel reads back as index 0.
		return B.Add<T>(go, s => s.Objs = new[] { panel });
	}

	/// <summary>
	/// Assumes the sheet was made by Sheet, whose first object is the panel.
	/// </summary>
	public static Transform Panel(MenuSheet s) { return s.Objs[0].transform; }

	/// <summary>Next and back buttons, wired to the sheet's own handlers.</summary>
	public static void Link(MenuSheet s, MenuSheet next, MenuSheet prev)
	{
		s.NextSheet = next;
		s.PrevSheet = prev;
		if (next != null) B.Button(Panel(s), "Next", s, "OnNextButton", "下一步");
		if (prev != null) B.Button(Panel(s), "Back", s, "OnPrevButton", "返回");
	}

	/// <summary>What every shop-aware sheet has: funds, add funds, the shop, the locked and buy-IAP panels.</summary>
	static void Shared(SSMenuSheet s, ShopSheet shop, AddFundsUI addFunds)
	{
		Transform p = Panel(s);
		s.Shop = shop;
		s.AddFunds = addFunds;
		s.Funds = B.Label(p, "Funds");
		B.Tween<TweenScale>(s.Funds.gameObject);
		B.Button(p, "AddFunds", s, "OnAddFundsBtn", "+");
		// The shop gets no button to open itself.
		if (s != shop) B.Button(p, "OpenShop", s, "OnOpenShop", "商店");
		s.Locked = B.Obj("Locked", p);
		B.Add<WidgetHelper>(s.Locked, w => w.Widgets = new UIWidget[] { B.Label(s.Locked.transform, "Reason") });
		// The shop's purchase button calls OnPurchase; the other sheets' call OnBuyIAP.
		s.BuyIAP = B.Button(p, "BuyIAP", s, s is ShopSheet ? "OnPurchase" : "OnBuyIAP", "购买").gameObject;
		// The label is looked up with inactive children included.
		B.Add<WidgetHelper>(s.BuyIAP, w => w.Widgets = new UIWidget[] { s.BuyIAP.GetComponentInChildren<UILabel>(true) });
	}

	public static void Messages(Transform ui)
	{
		GameObject go = B.Obj("Messages", ui);
		GameObject box = B.Obj("Box", go.transform);
		B.Add<MessageManager>(go, m =>
		{
			m.Box = box;
			m.Title = B.Label(box.transform, "Title");
			m.Text = B.Label(box.transform, "Text");
			// Only the Ok button's label is kept, so its text can be set later; it starts empty.
			m.ButtonText = B.Button(box.transform, "Ok", m, "OnOk").GetComponentInChildren<UILabel>();
			m.CloseBtn = B.Button(box.transform, "Close", m, "OnClose", "关闭").gameObject;
		});
	}

	static AddFundsUI AddFunds(Transform ui)
	{
		GameObject go = B.Obj("AddFundsDialog", ui);
		AddFundsUI a = B.Add<AddFundsUI>(go);
		B.Tween<TweenAlpha>(go);
		var packs = new List<GameObject>();
		// One button per funds pack, named by its store id; the same ids name the shop's preview
		// objects.
		foreach (string id in new[] { "com.jallerel.fes.5k", "com.jallerel.fes.12k", "com.jallerel.fes.30k", "com.jallerel.fes.100k" })
			packs.Add(B.Button(go.transform, id, a, "BuyFunds").gameObject);
		a.BuyFundsBtn = packs.ToArray();
		a.AdsLbl = B.Button(go.transform, "Ads", a, "BuyAds").GetComponentInChildren<UILabel>();
		B.Button(go.transform, "Cancel", a, "OnBuyCancel", "取消");
		// The dialog starts hidden.
		go.SetActive(false);
		return a;
	}

	static UIButton OfferButton(Transform parent, string name, int type, MenuGameManager mgm)
	{
		UIButton b = B.Button(parent, name, mgm, "OnOfferBtn");
		B.Tag(b.gameObject, type);
		B.Tween<TweenScale>(b.gameObject);
		b.gameObject.SetActive(false);
		return b;
	}

	static UIToggle[] Toggles(Transform parent, string prefix, MenuSheet s, string method, int group, params string[] names)
	{
		var list = new List<UIToggle>();
		for (int i = 0; i < names.Length; i++)
		{
			UIToggle t = B.Toggle(parent, prefix + i, s, method, group);
			// Each toggle is tagged with its index and its display name, and recolours its own
			// sprite through the WidgetHelper.
			B.Tag(t.gameObject, i, names[i]);
			B.Add<WidgetHelper>(t.gameObject, w => w.Widgets = new UIWidget[] { t.GetComponent<UISprite>() });
			list.Add(t);
		}
		return list.ToArray();
	}

	static void Options(OptionsSheet o, DepotConfigurator depot)
	{
		Transform p = Panel(o);
		o.Music = B.Slider(p, "Music", o, "OnMusicVolumeChanged");
		o.SoundFx = B.Slider(p, "SoundFx", o, "OnSoundFXVolumeChanged");
		// Groups 1 to 3 here, and 4 and 5 on the controls sheet, keep each choice a separate radio
		// set, so options and controls have their own input and gearbox toggles.
		o.PlayerInput = Toggles(p, "Input", o, "OnPlayerInputChanged", 1, "按钮", "倾斜", "手柄");
		o.Quality = Toggles(p, "Quality", o, "OnGameQualityChanged", 2, "低质量", "高质量");
		o.Gearbox = Toggles(p, "Gearbox", o, "OnGearboxChanged", 3, "自动", "手动");
		// Left at group 0, the default, so it switches on its own rather than as part of a set.
		o.Traffic = B.Toggle(p, "NoTraffic", o, "OnTrafficChanged");
		B.Add<WidgetHelper>(o.Traffic.gameObject, w => w.Widgets = new UIWidget[] { o.Traffic.GetComponent<UISprite>() });
		o.Development = B.Obj("Development", p);
		B.Button(o.Development.transform, "AddFires", o, "AddFires", "添加火灾");
		o.SelectedColor = Selected;
		o.DeSelectedColor = DeSelected;
		o.DepConf = depot;
	}

	static void AdvOptions(AdvOptionsSheet a, Light sun)
	{
		Transform p = Panel(a);
		a.SteeringSensitivity = B.Slider(p, "Sensitivity", a, "OnSensitivityChanged");
		a.SensitivityLbl = B.Label(p, "SensitivityLabel");
		a.DayNightBtn = B.Button(p, "DayNight", a, "OnDayNightButton");
		a.RainBtn = B.Button(p, "Rain", a, "OnRainButton");
		a.ShadowsBtn = B.Button(p, "Shadows", a, "OnShadowButton");
		a.MirrorsBtn = B.Button(p, "Mirrors", a, "OnMirrorsButton");
		a.DeleteCloudSave = B.Button(p, "DeleteCloud", a, "OnDeleteCloudButton");
		B.Button(p, "Privacy", a, "OnPrivacyPolicyButton");
		a.MainLight = sun;
	}

	static void Bonus(BonusSheet b)
	{
		var games = new List<WidgetHelper>();
		foreach (string app in new[] { "com.example.truckgame", "com.example.busgame" })
		{
			UIButton btn = B.Button(Panel(b), app, b, "OnGameSelected");
			// The app id is kept as the tag's string, with 0 as its number.
			B.Tag(btn.gameObject, 0, app);
			games.Add(B.Add<WidgetHelper>(btn.gameObject, w => w.Widgets = new UIWidget[] { btn.GetComponent<UISprite>(), btn.GetComponentInChildren<UILabel>() }));
		}
		b.Games = games.ToArray();
	}

	static void Controls(ControlsSheet c, LoadLevelSheet load)
	{
		Transform p = Panel(c);
		c.PlayerInput = Toggles(p, "Input", c, "OnPlayerInputChanged", 4, "按钮", "倾斜", "手柄");
		c.Gearbox = Toggles(p, "Gearbox", c, "OnGearboxChanged", 5, "自动", "手动");
		c.SelectedColor = Selected;
		c.DeSelectedColor = DeSelected;
		c.SteeringLbl = B.Label(p, "Steering");
		c.GearboxLbl = B.Label(p, "GearboxType");
		c.StartEngine = new AudioClip();
		c.Loadlevel = load;
		// Controls has no next sheet from Link, so its Next button, wired to its own OnNextButton,
		// is added here.
		B.Button(p, "Next", c, "OnNextButton", "出发");
	}

	static void Shop(ShopSheet s)
	{
		Transform p = Panel(s);
		s.IAPParent = B.Obj("Previews", p).transform;
		foreach (string id in new[] { "com.jallerel.fes.5k", "com.jallerel.fes.12k", "com.jallerel.fes.30k", "com.jallerel.fes.100k" })
			B.Obj(id, s.IAPParent, false);
		s.IAPDescription = B.Label(p, "Description");
		s.IAPPrice = B.Label(p, "Price");
		s.MenuItemPrefab = GarageSheets.ItemPrefab();
		s.Grid = B.Child<UIGrid>(p, "Grid");
		// Set up as the GarageSheets grids are: a grid with a centring component on the same
		// object.
		s.CoC = B.Add<UICenterOnChild>(s.Grid.gameObject);
		s.CenteredColor = Selected;
		s.DefaultColor = DeSelected;
		B.Button(p, "Restore", s, "OnRestorePurchases", "恢复购买");
	}
}
