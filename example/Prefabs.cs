/*
 * Builds the game-data prefab on first use: a root holding two vehicles, each with paints, wheels,
 * upgrades, pumps and accessories, plus three depot mods. Every item is a child object carrying a
 * property component. Part ids are derived from each vehicle's id so the two vehicles' parts don't
 * collide, and dependencies between parts are set as direct references. Each vehicle's body
 * becomes a separate prefab hung on its properties.
 */
using System.Collections.Generic;
using Ralrevia;
using UnityEngine;

/// <summary>
/// The prefabs the scenes hand to the game: the game data (the catalogue of vehicles, their parts and
/// the depot mods) and the vehicles.
/// </summary>
public static class Prefabs
{
	static GameObject _gameData;

	public static GameObject GameData
	{
		get
		{
			// Built once and cached; the build runs between the runtime's BeginLoad and EndLoad.
			if (_gameData == null)
			{
				Runtime.BeginLoad();
				_gameData = Runtime.MakePrefab(BuildGameData());
				Runtime.EndLoad();
			}
			return _gameData;
		}
	}

	static TorqueCurveData[] Curve(float scale)
	{
		// Four torque points scaled by the engine's power; with scale 1.4 the torques are 840,
		// 1260, 1400 and 1190 against the first values 1000 to 2500.
		return new[] { new TorqueCurveData(1000, 600 * scale), new TorqueCurveData(1500, 900 * scale),
			new TorqueCurveData(2000, 1000 * scale), new TorqueCurveData(2500, 850 * scale) };
	}

	static EngineData Engine(float scale, float consumption)
	{
		EngineData e = new EngineData();
		// A zero scale gives no torque curve at all, only a fuel consumption; every call in this
		// class passes a non-zero scale.
		e.TorqueCurve = scale != 0 ? Curve(scale) : null;
		e.FuelConsumption = consumption;
		return e;
	}

	static T Part<T>(Transform parent, int id, string name, int price, int unlock, string sprite = null) where T : ItemProperties
	{
		// A missing sprite name falls back to the part's name.
		return B.Child<T>(parent, name, p => { p.ID = id; p.Name = name; p.Price = price; p.UnlockValue = unlock; p.SpriteName = sprite ?? name; });
	}

	static GameObject BuildGameData()
	{
		GameObject root = B.Obj("GameData");
		B.Add<GameDataProperties>(root);
		Transform vehicles = B.Obj("Vehicles", root.transform).transform;
		Vehicle(vehicles, 1, "消防车", 0, 0, 1f);
		Vehicle(vehicles, 2, "重型消防车", 3000, 2, 1.4f);

		Transform mods = B.Obj("DepotMods", root.transform).transform;
		// The ids 9001 to 9003 must match, in this order, the depot mod objects MenuScene tags and
		// the ids GarageSheets gives the depot toggles.
		DepotProperties stove = Part<DepotProperties>(mods, 9001, "炉子", 1000, 0);
		stove.BurnModifier = 0.1f;
		DepotProperties big = Part<DepotProperties>(mods, 9002, "大炉子", 3000, 5);
		big.BurnModifier = 0.25f;
		big.DependsOn = stove;
		DepotProperties pump = Part<DepotProperties>(mods, 9003, "水泵站", 2000, 2);
		pump.BurnModifier = 0.05f;
		return root;
	}

	static void Vehicle(Transform parent, int id, string name, int price, int unlock, float power)
	{
		// Base for this vehicle's part ids: vehicle 2 gets paints 2001 and 2002, wheel 2011,
		// upgrades 2021 to 2025, pumps 2031 to 2033 and accessories 2041 to 2045.
		int b = id * 1000;
		VehicleProperties vp = B.Child<VehicleProperties>(parent, name, v =>
		{
			v.ID = id;
			v.Name = name;
			v.Price = price;
			v.UnlockValue = unlock;
			// Every figure scales with power; for the heavy truck (1.4) consumption and pump rate
			// are 28, the tank 210 and the water 4200, and fuel and water both start full.
			v.Engine = Engine(power, 20f * power);
			v.PumpLPS = 20f * power;
			v.Tank = 150f * power;
			v.Fuel = v.Tank;
			v.WaterCapacity = 3000f * power;
			v.Water = v.WaterCapacity;
		});
		Transform t = vp.transform;

		vp.Paints = new[] {
			Part<PaintProperties>(t, 0, "标准", 0, 0),
			Part<PaintProperties>(t, Globals.CustomPaintId, "自定义", 500, 0),
			Part<PaintProperties>(t, b + 1, "红色", 300, 0),
			Part<PaintProperties>(t, b + 2, "金色", 2000, 5),
		};
		Color[] colors = { Color.red, Color.white, new Color(0.8f, 0.1f, 0.1f), new Color(1f, 0.8f, 0.2f) };
		// colors is indexed alongside Paints, so the two arrays must keep the same length and
		// order.
		for (int i = 0; i < vp.Paints.Length; i++) vp.Paints[i].Mat = new Material { color = colors[i] };

		vp.Wheels = new[] { Part<WheelProperties>(t, 0, "标准轮", 0, 0), Part<WheelProperties>(t, b + 11, "越野轮", 800, 2) };

		UpgradeProperties ecu = Part<UpgradeProperties>(t, b + 21, "ECU", 600, 0);
		ecu.Engine = Engine(0.05f, -2f);
		UpgradeProperties turbo = Part<UpgradeProperties>(t, b + 22, "涡轮", 1500, 1);
		turbo.Engine = Engine(0.15f, 3f);
		UpgradeProperties boost = Part<UpgradeProperties>(t, b + 23, "增压", 2500, 3);
		boost.Engine = Engine(0.1f, 2f);
		boost.DependsOn = turbo;
		UpgradeProperties gearbox = Part<UpgradeProperties>(t, b + 24, "变速箱", 1200, 2);
		gearbox.Gearbox = new GearboxData { Name = "6速", Gears = new[] { -4.5f, 0f, 4.2f, 2.6f, 1.7f, 1.2f, 1f, 0.8f }, FinalDrive = 3.9f, ShiftTime = 0.4f };
		UpgradeProperties tank = Part<UpgradeProperties>(t, b + 25, "油箱", 800, 0);
		tank.FuelTank = 50f;
		vp.Upgrades = new[] { ecu, turbo, boost, gearbox, tank };

		PumpProperties hoses = Part<PumpProperties>(t, b + 31, "水管", 700, 0);
		hoses.LPS = 5f;
		PumpProperties turbine = Part<PumpProperties>(t, b + 32, "涡轮泵", 1800, 2);
		turbine.LPS = 10f;
		turbine.DependsOn = hoses;
		PumpProperties pressure = Part<PumpProperties>(t, b + 33, "高压泵", 3500, 4);
		pressure.LPS = 20f;
		pressure.DependsOn = turbine;
		vp.Pumps = new[] { hoses, turbine, pressure };

		vp.Prefab = VehiclePrefab(id, name, b);
	}


	static GameObject VehiclePrefab(int id, string name, int b)
	{
		GameObject go = B.Obj("Truck" + id);
		B.Add<Rigidbody>(go, r => r.mass = 8000f);
		B.Add<Axles>(go);
		FuelTank tank = B.Add<FuelTank>(go);
		B.Add<Drivetrain>(go, d => d.fuelTanks = new[] { tank });
		VehicleInputManager vim = B.Add<VehicleInputManager>(go);
		vim.BodyMaterial = new Material();
		vim.ExteriorObjects = new[] { B.Obj("Mirrors", go.transform) };
		vim.InteriorObjects = new[] { B.Obj("Cabin", go.transform) };
		WorldPrefabs.Equip(go, vim);
		Transform wheels = B.Obj("Wheels", go.transform).transform;
		// Only the first wheel model starts active.
		vim.WheelModels = new[] { B.Obj("标准轮", wheels), B.Obj("越野轮", wheels, false) };
		Transform acc = B.Obj("Accessories", go.transform).transform;
		var list = new List<AccessoryProperties>();
		string[] names = { "杂物", "警灯", "排气管", "保险杠", "遮阳板" };
		for (int i = 0; i < names.Length; i++)
		{
			AccessoryType type = (AccessoryType)i;
			// Each accessory type gets a free entry with ID 0 and a priced one. The index i runs
			// through AccessoryType from 0 to 4, so the fifth priced entry has ID b + 45 and price
			// 800. The lambda reads i correctly because Child runs it before returning.
			list.Add(B.Child<AccessoryProperties>(acc, "无" + names[i], a => { a.Type = type; a.ID = 0; a.Name = "无"; }));
			list.Add(B.Child<AccessoryProperties>(acc, names[i], a => { a.Type = type; a.ID = b + 41 + i; a.Name = names[i]; a.Price = 400 + 100 * i; }));
		}
		// All accessory objects start hidden.
		foreach (AccessoryProperties a in list) a.gameObject.SetActive(false);
		vim.Accessories = list.ToArray();
		return Runtime.MakePrefab(go);
	}
}
