/*
 * Fills the Menu scene's garage sheets with their widgets and wires each button, toggle and slider
 * to its sheet's handler by method name. Build must run after MenuScene has made the main camera
 * and the sheets, because it reparents the camera and hangs the camera paths under the camera's
 * new parent. The grid sheets share one cached item prefab, and each toggle sheet gets tagged
 * toggles in its own group.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>The garage's sheets in the scene Menu: vehicles, paints, pumps, upgrades, depot mods, wheels, accessories.</summary>
public static class GarageSheets
{
	/// <summary>
	/// Colours handed to the sheets: one for a centred or owned item, one for all others.
	/// </summary>
	static readonly Color Centered = Color.green, Default = Color.white;
	static GameObject _itemPrefab;

	/// <summary>A grid item: a tag for its object, a label, and a click that centres it.</summary>
	public static GameObject ItemPrefab()
	{
		// Made once and shared by the vehicles, paints and accessory sheets and by MenuScene's
		// shop.
		if (_itemPrefab == null)
		{
			GameObject go = B.Obj("Item");
			B.Add<Tag>(go);
			B.Add<UIButton>(go);
			B.Add<UICenterOnClick>(go);
			B.Label(go.transform, "Label");
			_itemPrefab = Runtime.MakePrefab(go);
		}
		return _itemPrefab;
	}

	static UIGrid Grid(Transform panel, out UICenterOnChild coc)
	{
		UIGrid grid = B.Child<UIGrid>(panel, "Grid");
		// The centring component sits on the grid's own object.
		coc = B.Add<UICenterOnChild>(grid.gameObject);
		return grid;
	}

	static UIButton BuySell(Transform panel, MonoBehaviour s)
	{
		return B.Button(panel, "BuySell", s, "OnBuySellButton");
	}

	static CameraPathAnimator Path(string name, float duration)
	{
		// Hangs under the camera's parent, so Build must reparent the camera first, as its opening
		// line does.
		return B.Child<CameraPathAnimator>(Camera.main.transform.parent, name, a => a.animationDuration = duration);
	}

	/// <summary>Toggles in one group, each with a tag, a sprite to recolour and its handler.</summary>
	static GameObject[] Mods(Transform panel, string prefix, MonoBehaviour s, string method, int group, int count, int[] ids = null)
	{
		var list = new List<GameObject>();
		for (int i = 0; i < count; i++)
		{
			UIToggle t = B.Toggle(panel, prefix + i, s, method, group);
			// The tag holds the given id when ids is passed, else the toggle's index; the depot
			// passes its mod ids so its toggles map to 9001 to 9003.
			B.Tag(t.gameObject, ids != null ? ids[i] : i);
			B.Add<WidgetHelper>(t.gameObject, w => w.Widgets = new UIWidget[] { t.GetComponent<UISprite>() });
			list.Add(t.gameObject);
		}
		return list.ToArray();
	}

	static T Lcd<T>(Transform panel, string name) where T : MonoBehaviour
	{
		T lcd = B.Child<T>(panel, name);
		foreach (string f in new[] { "Property1", "Property2", "Property3" })
			typeof(T).GetField(f).SetValue(lcd, B.Label(lcd.transform, f));
		return lcd;
	}

	public static void Build(GarageSheet garage, VehiclesSheet vehicles, PaintsSheet paints, PumpSheet pumps, UpgradeSheet upgrades,
		DepotSheet depot, WheelsSheet wheels, AccessoriesSheet accessories, AccessorySheet accessory, Transform spawn, DepotConfigurator depConf)
	{
		// Camera.main relies on the camera MenuScene.Build tagged MainCamera.
		Camera.main.transform.SetParent(B.Obj("CameraRig").transform, false);
		Transform p = MenuScene.Panel(garage);
		garage.LCD = B.Child<LCDVehicle>(p, "LCD", l =>
		{
			l.VehicleName = B.Label(l.transform, "Name");
			l.EnginePower = B.Label(l.transform, "Power");
			l.Property1 = B.Label(l.transform, "Torque");
			l.Property2 = B.Label(l.transform, "Gears");
			l.Property3 = B.Label(l.transform, "Fires");
			l.Property4 = B.Label(l.transform, "Pump");
			l.Mileage = B.Label(l.transform, "Mileage");
		});
		garage.VehiclesSheet = vehicles;
		garage.Pumps = pumps;
		garage.PowerTrain = upgrades;
		garage.Upgrades = depot;
		garage.Wheels = wheels;
		garage.Paints = paints;
		garage.Accessories = accessories;
		garage.VehicleSpawnLocation = spawn;
		garage.ToWheelsAnim = Path("ToWheels", 1f);
		garage.ToAccessoriesAnim = Path("ToAccessories", 1f);
		foreach (string h in new[] { "OnVehicles", "OnPowertrain", "OnPumps", "OnUpgrades", "OnWheels", "OnPaints", "OnAccessories" })
			B.Button(p, h.Substring(2), garage, h);

		p = MenuScene.Panel(vehicles);
		// The vehicles, paints and accessory sheets each get a grid with centring, a price label
		// and a BuySell button wired to OnBuySellButton.
		vehicles.VehicleMenuItemPrefab = ItemPrefab();
		vehicles.Grid = Grid(p, out vehicles.CoC);
		vehicles.ItemPrice = B.Label(p, "Price");
		vehicles.BuySellBtn = BuySell(p, vehicles);
		vehicles.CenteredColor = Centered;
		vehicles.DefaultColor = Default;
		vehicles.Garage = garage;

		p = MenuScene.Panel(paints);
		paints.MenuItemPrefab = ItemPrefab();
		paints.Grid = Grid(p, out paints.CoC);
		paints.ItemPrice = B.Label(p, "Price");
		paints.BuySellBtn = BuySell(p, paints);
		paints.CenteredColor = Centered;
		paints.DefaultColor = Default;
		paints.Garage = garage;
		paints.CustomPaintUI = B.Obj("CustomPaint", p);
		paints.RedSlider = Slider(paints.CustomPaintUI.transform, "Red", paints, "OnCustomPaint_Red");
		paints.GreenSlider = Slider(paints.CustomPaintUI.transform, "Green", paints, "OnCustomPaint_Green");
		paints.BlueSlider = Slider(paints.CustomPaintUI.transform, "Blue", paints, "OnCustomPaint_Blue");

		p = MenuScene.Panel(pumps);
		// Group numbers 10 to 13 keep each sheet's toggles a separate radio set, apart from
		// MenuScene's groups 1 to 5.
		pumps.PumpMods = Mods(p, "Pump", pumps, "OnPumpModSelected", 10, 3);
		pumps.ItemPrice = B.Label(p, "Price");
		pumps.BuySellBtn = BuySell(p, pumps);
		pumps.OwnedColor = Centered;
		pumps.DefaultColor = Default;
		pumps.Pump = Lcd<LCDPump>(p, "LCD");
		pumps.Garage = garage;

		p = MenuScene.Panel(upgrades);
		upgrades.UpgradeMods = Mods(p, "Upgrade", upgrades, "OnUpgradeModSelected", 11, 5);
		upgrades.ItemPrice = B.Label(p, "Price");
		upgrades.BuySellBtn = BuySell(p, upgrades);
		upgrades.OwnedEcuColor = upgrades.OwnedPwrColor = upgrades.OwnedEcoColor = Centered;
		upgrades.DefaultColor = Default;
		upgrades.Upgrade = Lcd<LCDUpgrade>(p, "LCD");
		upgrades.Garage = garage;

		p = MenuScene.Panel(depot);
		depot.DepConf = depConf;
		depot.DepotMods = Mods(p, "Mod", depot, "OnDepotModSelected", 12, 3, new[] { 9001, 9002, 9003 });
		depot.BuySellBtn = BuySell(p, depot);
		depot.ItemPrice = B.Label(p, "Price");
		depot.DefaultColor = Default;
		depot.OwnedColor = Centered;
		depot.FurnaceInfo = Lcd<LCDFurnace>(p, "LCD");
		// Built with no target, so its click is not wired here.
		depot.BurnerBtn = B.Button(p, "Burner", null, null);

		p = MenuScene.Panel(wheels);
		wheels.WheelMods = Mods(p, "Wheel", wheels, "OnWheelSelected", 13, 2);
		wheels.ItemPrice = B.Label(p, "Price");
		wheels.BuySellBtn = BuySell(p, wheels);
		wheels.OwnedColor = Centered;
		wheels.DefaultColor = Default;

		p = MenuScene.Panel(accessories);
		accessories.Accessory = accessory;
		string[] types = { "Misc", "Beacons", "Exhaust", "Bullbar", "Sunshade" };
		for (int i = 0; i < types.Length; i++)
			B.Tag(B.Button(p, types[i], accessories, "OnAccessory").gameObject, i);

		p = MenuScene.Panel(accessory);
		accessory.MenuItemPrefab = ItemPrefab();
		accessory.Grid = Grid(p, out accessory.CoC);
		accessory.ItemPrice = B.Label(p, "Price");
		accessory.BuySellBtn = BuySell(p, accessory);
		accessory.CenteredColor = Centered;
		accessory.DefaultColor = Default;
		accessory.Garage = garage;
	}

	static UISlider Slider(Transform parent, string name, MonoBehaviour s, string method)
	{
		UISlider slider = B.Slider(parent, name, s, method);
		// Each colour slider carries a Glow sprite child.
		B.Child<UISprite>(slider.transform, "Glow");
		return slider;
	}
}
