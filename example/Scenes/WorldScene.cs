/*
 * Assembles the world scene's objects at run time: camera, sun and climate, the world manager fed
 * with WorldPrefabs' cells and assets, the UI tree with the HUD, its dialogs, the overlay and the
 * minimap, and the game manager that ties them together. Build runs its steps in an order that
 * matters. The sun exists before the climate, minimap and game manager refer to it, and the HUD
 * exists before the game manager's set-up hangs the quit button under its confirm panel. Each
 * helper creates one part of the UI under a given parent and returns what other parts must refer
 * to. Dialog buttons are wired to their handlers by method name and left inactive.
 */
using UnityEngine;

/// <summary>
/// The scene IW_World: the world manager with its cells, the climate, the game manager with the
/// driving controls, the HUD with its dialogs, the minimap and the overlay.
/// </summary>
public static class WorldScene
{
	public static void Build()
	{
		// The MainCamera tag is what Unity's Camera.main looks up.
		Camera cam = B.Add<Camera>(B.Obj("Main Camera"), c => c.tag = "MainCamera");
		B.Add<CameraSmoothFollow>(cam.gameObject);
		// One sun light is shared by the climate, the minimap and the game manager's
		// DirectionalLight.
		Light sun = B.Child<Light>(null, "Sun");
		B.Add<IWClimate>(B.Obj("Climate"), c => c.Sun = sun);
		B.Add<IWManager>(B.Obj("World"), w =>
		{
			// Reading Cells and Assets here builds both prefab arrays if neither has been built
			// yet.
			w.CellPrefabs = WorldPrefabs.Cells;
			w.AssetPrefabs = WorldPrefabs.Assets;
			w.SpawnPoint = B.Obj("SpawnPoint").transform;
		});

		Transform ui = B.Obj("UI").transform;
		MenuScene.Messages(ui);
		// The HUD must exist before the game manager is set up, because the quit button is placed
		// inside hud.QuitConfirm.
		GameMenuHelper hud = Hud(ui);
		B.Child<OverlayManager>(ui, "Overlay", o =>
		{
			o.Overlay = B.Tween<TweenAlpha>(B.Child<UISprite>(o.transform, "Black").gameObject, 0.5f);
			o.Text = B.Label(o.transform, "Text");
		});
		Minimap(ui, sun);

		GameObject gm = B.Obj("_GameManager_");
		FPSMovement fps = B.Child<FPSMovement>(null, "Firefighter");
		// The firefighter starts inactive, so its FPSMovement Update does not move it with the
		// input axes while the player drives.
		fps.gameObject.SetActive(false);
		B.Add<PerformanceStats>(gm, p => p.StatsLabel = B.Label(ui, "FPS"));
		B.Add<IWGameManager>(gm, g =>
		{
			g.GameDataPrefab = Prefabs.GameData;
			g.DirectionalLight = sun;
			g.MainCamera = cam;
			// Name of the level that holds the traffic system.
			g.TrafficLevel = "Traffic";
			g.FPSCharacter = fps;
			g.Notification = B.Child<SSNotification>(ui, "Notification", n => n.Text = B.Label(n.transform, "Text"));
			g.Notification.Text.gameObject.SetActive(false);
			// The inputs' order must match InputMode (buttons, tilt, gamepad), which indexes this
			// array.
			g.PlayerInput = Inputs(ui);
			// Built inside the game manager's set-up so the button can call OnQuitApp on g; it
			// goes under the HUD's quit confirmation panel.
			B.Button(hud.QuitConfirm.transform, "QuitGame", g, "OnQuitApp", "退出游戏");
		});
	}

	static PlayerInput[] Inputs(Transform ui)
	{
		ButtonPlayerInput buttons = B.Child<ButtonPlayerInput>(ui, "Buttons", b =>
		{
			b.SteerLeftObject = B.Obj("Left", b.transform);
			b.SteerRightObject = B.Obj("Right", b.transform);
			b.AccelObject = B.Obj("Accel", b.transform);
			b.BrakeObject = B.Obj("Brake", b.transform);
		});
		TiltPlayerInput tilt = B.Child<TiltPlayerInput>(ui, "Tilt", t =>
		{
			t.AccelObject = B.Obj("Accel", t.transform);
			t.BrakeObject = B.Obj("Brake", t.transform);
		});
		GamepadPlayerInput pad = B.Child<GamepadPlayerInput>(ui, "Gamepad");
		return new PlayerInput[] { buttons, tilt, pad };
	}

	/// <summary>
	/// Every dialog gets an alpha tween on its own object before its component is added; Hud passes
	/// the HUD's transform so the dialogs nest there.
	/// </summary>
	static T Dialog<T>(Transform ui, string name) where T : MonoBehaviour
	{
		GameObject go = B.Obj(name, ui);
		B.Tween<TweenAlpha>(go);
		T d = B.Add<T>(go);
		return d;
	}

	/// <summary>
	/// Each handler name loses its first two characters to name its button, so "OnBuyCancel" gives
	/// a button BuyCancel that calls OnBuyCancel on d. A name shorter than two characters makes
	/// Substring throw.
	/// </summary>
	static void Buttons(MonoBehaviour d, params string[] handlers)
	{
		foreach (string h in handlers) B.Button(d.transform, h.Substring(2), d, h);
	}

	static GameMenuHelper Hud(Transform ui)
	{
		GameObject go = B.Obj("HUD", ui);
		Transform t = go.transform;
		GameMenuHelper h = go.AddComponent<GameMenuHelper>();
		h.UIBase = B.Child<UIWidget>(t, "Base");
		// These fields are set by reflection, so each name must be a public instance field of
		// GameMenuHelper. GetField returns null for any other name, and the SetValue call then
		// throws.
		foreach (string b in new[] { "ExitButton", "HelpButton", "DevCompleteMission", "Headlights", "MinimapBtn", "FuelBtn", "CruiseControl", "Wipers", "TollBtn", "CarwashBtn", "FireBtn", "HydrantBtn", "BeaconsBtn", "DepotBtn", "AdjustSeatBtn" })
			typeof(GameMenuHelper).GetField(b).SetValue(h, B.Button(t, b, null, null));
		// These six buttons start hidden, and the cast requires each of their fields to hold a
		// UIButton.
		foreach (string b in new[] { "FuelBtn", "TollBtn", "CarwashBtn", "FireBtn", "HydrantBtn", "DepotBtn" })
			((UIButton)typeof(GameMenuHelper).GetField(b).GetValue(h)).gameObject.SetActive(false);
		h.GPS = B.Button(t, "GPS", null, null);
		B.Tween<TweenColor>(h.GPS.gameObject);
		h.QuitConfirm = B.Obj("QuitConfirm", t, false);
		h.QuitYes = B.Button(h.QuitConfirm.transform, "Yes", null, null, "是");
		h.QuitNo = B.Button(h.QuitConfirm.transform, "No", null, null, "否");
		GameObject camPanel = B.Obj("CameraPanel", t);
		h.DriverCamera = B.Button(camPanel.transform, "DriverCamera", null, null);
		// CameraName is the first UILabel that GetComponentInChildren finds under the driver
		// camera button.
		h.CameraName = h.DriverCamera.GetComponentInChildren<UILabel>();
		h.HeadlightBeam = B.Button(t, "HeadlightBeam", null, null, "低");
		// WidgetHelper gets the beam button's own label as its only widget, and the button then
		// starts hidden.
		B.Add<WidgetHelper>(h.HeadlightBeam.gameObject, w => w.Widgets = new UIWidget[] { h.HeadlightBeam.GetComponentInChildren<UILabel>() });
		h.HeadlightBeam.gameObject.SetActive(false);
		h.Debug = B.Label(t, "Debug");
		h.RouteDistance = B.Label(t, "RouteDistance");
		B.Tween<TweenScale>(h.RouteDistance.gameObject);
		h.RouteDistance.gameObject.SetActive(false);
		// The funds panel and its label each get their own scale tween. TWFunds keeps the panel's
		// tween, and the panel starts hidden while the water panel stays visible.
		h.TWFunds = B.Tween<TweenScale>(B.Obj("FundsPanel", t));
		h.Funds = B.Label(h.TWFunds.transform, "Funds");
		B.Tween<TweenScale>(h.Funds.gameObject);
		h.TWWater = B.Tween<TweenScale>(B.Obj("WaterPanel", t));
		// The tank slider has no change handler, and the water label is parented to the slider.
		UISlider tank = B.Slider(h.TWWater.transform, "Tank", null, null);
		h.WaterAmount = B.Label(tank.transform, "Water");
		B.Tween<TweenScale>(h.WaterAmount.gameObject);
		h.TWFunds.gameObject.SetActive(false);
		h.Fuel = B.Child<UISprite>(B.Obj("FuelGauge", t).transform, "Fuel");
		h.Speed = B.Label(t, "Speed");
		h.Network = B.Obj("Network", t, false);
		h.ParkingBrakeParent = B.Obj("ParkingBrakePanel", t);
		h.ParkingBrake = B.Button(h.ParkingBrakeParent.transform, "ParkingBrake", null, null, "P");

		h.BuyFuel = Dialog<BuyFuelUI>(t, "BuyFuel");
		Transform d = h.BuyFuel.transform;
		h.BuyFuel.Liters = B.Label(d, "Liters");
		h.BuyFuel.Price = B.Label(d, "Price");
		h.BuyFuel.Effectiveness = B.Label(d, "Effectiveness");
		// The tank slider reports changes to OnFuelAmountChanged; the Ads button calls
		// SetAdsValues, and PayAdsLbl keeps that button's label.
		h.BuyFuel.Tank = B.Slider(d, "Tank", h.BuyFuel, "OnFuelAmountChanged");
		h.BuyFuel.PayAdsLbl = B.Button(d, "Ads", h.BuyFuel, "SetAdsValues").GetComponentInChildren<UILabel>();
		Buttons(h.BuyFuel, "OnBuyMoney", "OnBuyCancel");

		h.Help = Dialog<HelpUI>(t, "Help");
		h.Carwash = Dialog<CarwashUI>(t, "Carwash");
		// CarwashUI derives from HelpUI, so one loop gives both dialogs the same Pay, Ad and
		// cancel buttons.
		foreach (HelpUI help in new[] { h.Help, h.Carwash })
		{
			help.PayLbl = B.Button(help.transform, "Pay", help, "OnBuyMoney").GetComponentInChildren<UILabel>();
			help.AdLbl = B.Button(help.transform, "Ad", help, "OnBuyAds").GetComponentInChildren<UILabel>();
			Buttons(help, "OnBuyCancel");
		}

		h.Toll = Dialog<TollUI>(t, "Toll");
		h.Toll.PayLbl = B.Button(h.Toll.transform, "Pay", h.Toll, "OnBuyMoney").GetComponentInChildren<UILabel>();
		h.Toll.AdLbl = B.Button(h.Toll.transform, "Ad", h.Toll, "OnBuyAds").GetComponentInChildren<UILabel>();
		h.Toll.DescLbl = B.Label(h.Toll.transform, "Description");
		Buttons(h.Toll, "OnBuyCancel");

		h.Reward = Dialog<RewardUI>(t, "Reward");
		d = h.Reward.transform;
		h.Reward.FundsLbl = B.Label(d, "Funds");
		h.Reward.ItemsLbl = B.Label(d, "Items");
		h.Reward.WaterLbl = B.Label(d, "Water");
		h.Reward.NextFireLbl = B.Label(d, "NextFire");
		h.Reward.BonusBtn = B.Button(d, "Bonus", h.Reward, "OnBonus");
		h.Reward.BonusLbl = h.Reward.BonusBtn.GetComponentInChildren<UILabel>();
		Buttons(h.Reward, "OnOk");

		h.SimpleGPS = Dialog<SimpleGPSUI>(t, "GPSDialog");
		d = h.SimpleGPS.transform;
		h.SimpleGPS.Grid = B.Child<UIGrid>(d, "Fires");
		h.SimpleGPS.ItemsLbl = B.Label(d, "Items");
		// The fire list item is built as a free object whose click calls OnFire on the GPS dialog,
		// then made the prefab for entries in the Fires grid.
		GameObject item = B.Obj("Fire");
		B.Add<Tag>(item);
		B.Add<UIButton>(item).onClick.Add(B.Call(h.SimpleGPS, "OnFire"));
		B.Label(item.transform, "Label");
		h.SimpleGPS.FireItemPrefab = Runtime.MakePrefab(item);
		Buttons(h.SimpleGPS, "OnDepot", "OnFuel", "OnClose");

		h.Fire = Dialog<FireUI>(t, "FireDialog");
		// FireUI's Start hooks a press listener onto this Spray object, so Spraying is true only
		// while it is held.
		h.Fire.SprayButton = B.Obj("Spray", h.Fire.transform);
		h.Fire.WaterLabel = B.Label(h.Fire.transform, "Water");
		Buttons(h.Fire, "OnLeave");

		h.AdjustSeat = Dialog<AdjustSeatUI>(t, "AdjustSeat");
		d = h.AdjustSeat.transform;
		h.AdjustSeat.LeftRight = B.Slider(d, "LeftRight", h.AdjustSeat, "OnSliderLeftRight");
		h.AdjustSeat.UpDown = B.Slider(d, "UpDown", h.AdjustSeat, "OnSliderUpDown");
		h.AdjustSeat.FwdBck = B.Slider(d, "FwdBck", h.AdjustSeat, "OnSliderFwdBck");
		Buttons(h.AdjustSeat, "OnContinue", "OnReset");
		// Every dialog is built active and switched off only here, once all its children and links
		// exist. FireUI's Start, and so its Spray listener, waits until that dialog is first
		// shown.
		foreach (MonoBehaviour dialog in new MonoBehaviour[] { h.BuyFuel, h.Help, h.Carwash, h.Toll, h.Reward, h.SimpleGPS, h.Fire, h.AdjustSeat })
			dialog.gameObject.SetActive(false);
		return h;
	}

	static void Minimap(Transform ui, Light sun)
	{
		GameObject go = B.Obj("Minimap", ui);
		B.Add<IWMinimap>(go, m =>
		{
			// The minimap camera is made with a null parent rather than under the minimap object.
			m._cam = B.Child<Camera>(null, "MinimapCamera");
			m.SunLight = sun;
			m.MinimapPanel = B.Child<UIPanel>(go.transform, "Panel");
			// MinimapParent sits under the panel, and the cell prefab is a free object that
			// carries only a UITexture.
			m.MinimapParent = B.Obj("Map", m.MinimapPanel.transform).transform;
			m.MinimapArrow = B.Obj("Arrow", go.transform);
			GameObject cell = B.Obj("MinimapCell");
			B.Add<UITexture>(cell);
			m.MinimapCellPrefab = Runtime.MakePrefab(cell);
		});
	}
}
