/*
 * Builds, on first request, the prefab objects the world is assembled from: six map cells, five
 * placeable assets, and the colliders, cameras and lights fitted to a truck. Cells and Assets each
 * build their array once and keep it in a static field, so every later read returns the same
 * objects. Every cell comes from Cell<T>, which lays out the ground collider and the eight road
 * waypoints in the same places for every kind; each kind then adds its own arrows or triggers.
 * Each finished object is passed to Runtime.MakePrefab before its array is stored.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>The world's prefabs: the cells named by the map's cell types, the assets, and what the truck carries.</summary>
public static class WorldPrefabs
{
	/// <summary>
	/// Layer number given to every cell's ground object.
	/// </summary>
	const int Ground = 12;
	/// <summary>
	/// Null until the matching property is first read; after that each holds its built array for
	/// the rest of the run.
	/// </summary>
	static GameObject[] _cells, _assets;

	/// <summary>
	/// Returns the collider so callers can set its center; a collider left alone keeps its center
	/// at the object's origin.
	/// </summary>
	static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false)
	{
		return B.Add<BoxCollider>(go, c => { c.size = size; c.isTrigger = trigger; });
	}

	/// <summary>
	/// Places a waypoint child of the cell at local (x, 0, z), turned about the vertical axis by
	/// heading degrees, where 0 faces +z (north) and 90 faces +x (east).
	/// </summary>
	static TrafficWaypoint Point(Transform cell, string name, float x, float z, float heading)
	{
		TrafficWaypoint wp = B.Child<TrafficWaypoint>(cell, name);
		wp.transform.localPosition = new Vector3(x, 0, z);
		wp.transform.localEulerAngles = new Vector3(0, heading, 0);
		return wp;
	}

	static GameObject Arrow(Transform parent, string name)
	{
		return B.Obj(name, parent, false);
	}

	/// <summary>A cell: the ground, the road's entry and exit points on each side (right-hand traffic), an arrow.</summary>
	static T Cell<T>(string type) where T : IWCell
	{
		GameObject go = B.Obj(type);
		T c = B.Add<T>(go);
		GameObject ground = B.Obj("Ground", go.transform);
		ground.layer = Ground;
		// The ground box is Size wide and 1 high, lowered by half its height so its top lies at y
		// = 0, the height of the waypoints.
		Box(ground, new Vector3(IWCell.Size, 1, IWCell.Size)).center = new Vector3(0, -0.5f, 0);
		// e = 108 / 2 - 2 = 52, so waypoints sit 2 units inside each edge, and each side's pair
		// sits 2 units either side of that side's centre line.
		float e = IWCell.Size / 2 - 2;
		// Entries face into the cell and exits face out of it. Keeping to the right, the north
		// entry heads south (180) at x = -2 and the north exit heads north (0) at x = +2; the
		// other sides follow by rotation.
		c.NorthEntry = Point(go.transform, "NorthEntry", -2, e, 180);
		c.NorthExit = Point(go.transform, "NorthExit", 2, e, 0);
		c.EastEntry = Point(go.transform, "EastEntry", e, 2, 270);
		c.EastExit = Point(go.transform, "EastExit", e, -2, 90);
		c.SouthEntry = Point(go.transform, "SouthEntry", 2, -e, 0);
		c.SouthExit = Point(go.transform, "SouthExit", -2, -e, 180);
		c.WestEntry = Point(go.transform, "WestEntry", -e, -2, 90);
		c.WestExit = Point(go.transform, "WestExit", -e, 2, 270);
		c.DirectionArrow = Arrow(go.transform, "Arrow");
		return c;
	}

	public static GameObject[] Cells
	{
		get
		{
			if (_cells == null)
			{
				var list = new List<GameObject>();
				list.Add(Cell<IWCell>("road").gameObject);
				// Only the crossing cell gets the pedestrian targets and walker.
				IWCell cross = Cell<IWCell>("cross");
				Pedestrians(cross.transform);
				list.Add(cross.gameObject);
				IWRoundabout round = Cell<IWRoundabout>("roundabout");
				// The roundabout keeps one arrow per manoeuvre, in this order, next to the
				// DirectionArrow every cell has.
				round.Arrows = new[] { Arrow(round.transform, "Right"), Arrow(round.transform, "Straight"), Arrow(round.transform, "Left"), Arrow(round.transform, "UTurn") };
				list.Add(round.gameObject);
				IWOverpassIntersection over = Cell<IWOverpassIntersection>("overpass");
				over.ArrowRightOff = Arrow(over.transform, "RightOff");
				over.ArrowRightOn = Arrow(over.transform, "RightOn");
				over.ArrowLeftOn = Arrow(over.transform, "LeftOn");
				over.ArrowLeftOff = Arrow(over.transform, "LeftOff");
				over.ArrowStraightL = Arrow(over.transform, "StraightL");
				over.ArrowStraightR = Arrow(over.transform, "StraightR");
				list.Add(over.gameObject);
				IWFireDepotCell depot = Cell<IWFireDepotCell>("depot");
				// The spawn point and the depot's 24 x 6 x 24 trigger share the cell's (-20, -20)
				// corner, and the spawn is raised 1 unit above the ground.
				depot.Spawn = B.Obj("Spawn", depot.transform).transform;
				depot.Spawn.localPosition = new Vector3(-20, 1, -20);
				depot.EntryArrow = Arrow(depot.transform, "EntryArrow");
				depot.ExitArrow = Arrow(depot.transform, "ExitArrow");
				Box(B.Add<IWFireDepot>(B.Obj("Depot", depot.transform)).gameObject, new Vector3(24, 6, 24), true).center = new Vector3(-20, 0, -20);
				list.Add(depot.gameObject);
				IWFuelStationCell fuel = Cell<IWFuelStationCell>("fuel");
				fuel.EntryArrow = Arrow(fuel.transform, "EntryArrow");
				fuel.ExitArrow = Arrow(fuel.transform, "ExitArrow");
				// The station's 20 x 6 x 20 trigger sits in the (20, 20) corner, opposite the
				// depot's.
				Box(B.Add<IWFuelStation>(B.Obj("Station", fuel.transform)).gameObject, new Vector3(20, 6, 20), true).center = new Vector3(20, 0, 20);
				list.Add(fuel.gameObject);
				// Each cell goes to Runtime.MakePrefab only after all its children and fields are
				// set.
				foreach (GameObject go in list) Runtime.MakePrefab(go);
				_cells = list.ToArray();
			}
			return _cells;
		}
	}

	/// <summary>Three pedestrian targets in a row, the last a dead end, and one pedestrian.</summary>
	static void Pedestrians(Transform cell)
	{
		var targets = new List<IWNPCTarget>();
		// The targets stand 6 units apart along x at z = 20, at (20, 0, 20), (26, 0, 20) and (32,
		// 0, 20).
		for (int i = 0; i < 3; i++)
		{
			IWNPCTarget t = B.Child<IWNPCTarget>(cell, "Target" + i, x => x.Id = i);
			t.transform.localPosition = new Vector3(20 + 6 * i, 0, 20);
			targets.Add(t);
		}
		// The links run from 0 to 1 and from 1 to 2 only, so target 2 has no next target.
		targets[0].NextTargets.Add(targets[1]);
		targets[1].NextTargets.Add(targets[2]);
		GameObject walker = B.Obj("Pedestrian", cell);
		// The walker starts on target 0 and is given target 1, the next one along the chain.
		walker.transform.localPosition = targets[0].transform.localPosition;
		B.Add<Animator>(walker);
		B.Add<IWNPCMovement>(walker, n => n.Target = targets[1]);
	}

	/// <summary>
	/// Every asset gets a trigger box of the given size centred on its origin, and IWAsset's
	/// trigger handlers use it to see the player drive in and out.
	/// </summary>
	static GameObject Asset<T>(string type, Vector3 size) where T : IWAsset
	{
		GameObject go = B.Obj(type);
		B.Add<T>(go);
		Box(go, size, true);
		return go;
	}

	public static GameObject[] Assets
	{
		get
		{
			if (_assets == null)
			{
				GameObject fire = Asset<IWFire>("fire", new Vector3(24, 8, 24));
				var flames = new List<GameObject>();
				// The five flames are stored in Flames in the order they are created.
				for (int i = 0; i < 5; i++) flames.Add(B.Obj("Flame" + i, fire.transform, false));
				fire.GetComponent<IWFire>().Flames = flames.ToArray();
				GameObject toll = Asset<IWTollGate>("toll", new Vector3(12, 6, 6));
				toll.GetComponent<IWTollGate>().Barrier = B.Obj("Barrier", toll.transform);
				toll.GetComponent<IWTollGate>().PriceInAdValue = 2;
				// The ferry reuses IWTollGate. Its Ramp fills the Barrier field, and the Ferry
				// flag sets it apart from the toll gate.
				GameObject ferry = Asset<IWTollGate>("ferry", new Vector3(12, 6, 12));
				ferry.GetComponent<IWTollGate>().Barrier = B.Obj("Ramp", ferry.transform);
				ferry.GetComponent<IWTollGate>().Ferry = true;
				// The array order is fire, hydrant, carwash, toll, ferry; the hydrant and the
				// carwash need no further set-up.
				_assets = new[] { fire, Asset<IWHydrant>("hydrant", new Vector3(8, 6, 8)), Asset<IWCarwash>("carwash", new Vector3(12, 6, 12)), toll, ferry };
				foreach (GameObject go in _assets) Runtime.MakePrefab(go);
			}
			return _assets;
		}
	}

	/// <summary>What the truck carries for driving: its box, cameras, lights, beacons and the rain on the windscreen.</summary>
	public static void Equip(GameObject truck, VehicleInputManager vim)
	{
		// The truck's box is 2.5 wide, 3 high and 8 long, raised by half its height so its bottom
		// sits at the truck's origin.
		Box(truck, new Vector3(2.5f, 3, 8)).center = new Vector3(0, 1.5f, 0);
		Transform cams = B.Obj("Cameras", truck.transform).transform;
		vim.Seat = B.Obj("Seat", cams).transform;
		B.Obj("Inside", vim.Seat);
		B.Obj("Outside", vim.Seat);
		vim.DriverCamera = B.Child<Camera>(cams, "Driver");
		vim.DriverCamera.transform.localPosition = new Vector3(-0.5f, 2.2f, 2.5f);
		// Seat and driver camera are both children of Cameras, so copying the local position puts
		// the seat exactly at (-0.5, 2.2, 2.5).
		vim.Seat.localPosition = vim.DriverCamera.transform.localPosition;
		// The tween and free-view components start disabled, and both cameras are switched off
		// below, so none of these render or move until something enables them.
		B.Add<TweenTransform>(vim.DriverCamera.gameObject, t => t.enabled = false);
		B.Add<CameraFreeView>(vim.DriverCamera.gameObject, c => c.enabled = false);
		vim.TopCamera = B.Child<Camera>(cams, "Top");
		// The top camera sits 30 units above the truck, and its follow component is disabled like
		// the others.
		vim.TopCamera.transform.localPosition = new Vector3(0, 30, 0);
		B.Add<CameraTopFollow>(vim.TopCamera.gameObject, c => { c.enabled = false; c.ZoomAmount = 20; c.MoveAmount = -10; });
		vim.DriverCamera.enabled = vim.TopCamera.enabled = false;
		vim.Headlights = new[] { B.Obj("HeadlightL", truck.transform, false), B.Obj("HeadlightR", truck.transform, false) };
		vim.HighBeams = B.Obj("HighBeams", truck.transform, false);
		vim.RainDrops = B.Obj("RainDrops", truck.transform, false);
		// The beacons get two new materials and two lights parented to the truck.
		B.Add<AlarmBeacons>(truck, a =>
		{
			a.BlueBeacon = new Material();
			a.RedBeacon = new Material();
			a.BlueLight = B.Child<Light>(truck.transform, "BlueLight");
			a.RedLight = B.Child<Light>(truck.transform, "RedLight");
		});
	}
}
