/*
 * Holds one vehicle's catalogue values next to the player's state of it, and looks up its items.
 * Paints, wheels, pumps and upgrades are found by ID with a linear search that gives the first
 * match or null. Upgrade state lives in a private list of disabled IDs, so an owned upgrade counts
 * as enabled unless it is listed; GetTorqueCurve and VehicleInputManager.SetProperties both read
 * it through IsUpgradeEnabled. Data turns the owned state into a dictionary of plain values and
 * back, and on load the presence of the fires key alone decides ownership.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ralrevia;

/// <summary>
/// One vehicle of the catalogue and the player's state of it. Vehicles are owned through their own
/// data, which Data saves and restores; DataIdx is set at runtime by GameDataProperties.
/// </summary>
public class VehicleProperties : MonoBehaviour
{
	public int ID;
	public string Name;
	public string IAPId;
	public int Price;
	public int UnlockValue;
	public GameObject Prefab;
	public EngineData Engine;
	public float PumpLPS;
	public float Tank;
	public float WaterCapacity;
	public PaintProperties[] Paints;
	public WheelProperties[] Wheels;
	public UpgradeProperties[] Upgrades;
	public PumpProperties[] Pumps;

	public bool Owned;
	public int Fires;
	public int Mileage;
	public float Fuel;
	public float Water;
	public float Suppressant;
	public float Dirt = 1f;
	public int ActivePaint;
	public int ActiveWheel;
	public int ActivePump;
	/// <summary>
	/// One slot per AccessoryType value, indexed by the enum's integer and holding the fitted
	/// accessory's ID; GetAccessory and SetAccessory work only if the enum values run from 0
	/// without gaps.
	/// </summary>
	public int[] Accessories = new int[System.Enum.GetValues(typeof(AccessoryType)).Length];
	public Color CustomColor = Color.white;
	public bool InDepot = true;
	public bool Ticket;
	public string SpawnCell;
	public string WorldMap;
	public float Snow;
	public float Outside;
	/// <summary>
	/// Saved and restored as it stands under the state key; on load a value that is not a
	/// dictionary becomes an empty one.
	/// </summary>
	public IDictionary State = new Dictionary<string, object>();

	/// <summary>
	/// IDs of upgrades the player switched off; DisableUpgrade keeps each ID at most once, so the
	/// single Remove in EnableUpgrade clears it.
	/// </summary>
	List<int> _disabledUpgrades = new List<int>();
	int _dataIdx;

	public int DataIdx
	{
		get { return _dataIdx; }
		set { _dataIdx = value; }
	}

	/// <summary>
	/// Null when no paint in Paints carries Globals.CustomPaintId.
	/// </summary>
	public PaintProperties CustomPaint
	{
		get { return GetPaint(Globals.CustomPaintId); }
	}

	/// <summary>
	/// Null when ActivePaint matches no paint; VehicleInputManager.SetProperties then falls back to
	/// Paints[0].
	/// </summary>
	public PaintProperties GetPaint()
	{
		return GetPaint(ActivePaint);
	}

	/// <summary>
	/// The first paint whose ID matches, or null; with duplicate IDs the earlier entry wins.
	/// GetWheel, GetPump and GetUpgrade below search the same way.
	/// </summary>
	public PaintProperties GetPaint(int id)
	{
		foreach (PaintProperties p in Paints)
			if (p.ID == id) return p;
		return null;
	}

	public WheelProperties GetWheel(int id)
	{
		foreach (WheelProperties p in Wheels)
			if (p.ID == id) return p;
		return null;
	}

	public PumpProperties GetPump(int id)
	{
		foreach (PumpProperties p in Pumps)
			if (p.ID == id) return p;
		return null;
	}

	public UpgradeProperties GetUpgrade(int id)
	{
		foreach (UpgradeProperties p in Upgrades)
			if (p.ID == id) return p;
		return null;
	}

	public int GetAccessory(AccessoryType type)
	{
		return Accessories[(int)type];
	}

	public void SetAccessory(AccessoryType type, int id)
	{
		Accessories[(int)type] = id;
	}

	/// <summary>Litres per second of the vehicle's own pump and the active pump upgrade.</summary>
	public float GetPumpPower()
	{
		// With PumpLPS 20 and an active pump of 15 the result is 35; an ActivePump that matches no
		// pump adds nothing, giving 20.
		PumpProperties p = GetPump(ActivePump);
		return PumpLPS + (p != null ? p.LPS : 0f);
	}

	/// <summary>A bought upgrade is enabled until the player disables it.</summary>
	public bool IsUpgradeEnabled(UpgradeProperties p)
	{
		// Ownership is read from the upgrade itself, so an unowned upgrade is never enabled,
		// whatever the list holds.
		return p.Owned && !_disabledUpgrades.Contains(p.ID);
	}

	public void EnableUpgrade(UpgradeProperties p)
	{
		_disabledUpgrades.Remove(p.ID);
	}

	public void DisableUpgrade(UpgradeProperties p)
	{
		if (!_disabledUpgrades.Contains(p.ID)) _disabledUpgrades.Add(p.ID);
	}

	/// <summary>
	/// The engine's torque curve with the torque of every enabled upgrade added at each RPM point.
	/// </summary>
	public TorqueCurveData[] GetTorqueCurve()
	{
		// The result has exactly the base engine's RPM points; upgrade curves are only sampled
		// there, so their points in between do not show.
		TorqueCurveData[] curve = new TorqueCurveData[Engine.TorqueCurve.Length];
		for (int i = 0; i < curve.Length; i++)
		{
			float rpm = Engine.TorqueCurve[i].RPM;
			float torque = Engine.TorqueCurve[i].Torque;
			foreach (UpgradeProperties u in Upgrades)
				if (u.Engine != null && u.Engine.TorqueCurve != null && IsUpgradeEnabled(u))
					torque += TorqueAt(u.Engine.TorqueCurve, rpm);
			curve[i] = new TorqueCurveData(rpm, torque);
		}
		return curve;
	}

	/// <summary>
	/// Samples a curve sorted by rising RPM with linear interpolation, holding the first torque
	/// below the first point and the last torque beyond the last point; an empty curve adds 0.
	/// Example: 1500 RPM between 1000→100 and 2000→200 gives t = 0.5 and 150.
	/// </summary>
	static float TorqueAt(TorqueCurveData[] curve, float rpm)
	{
		if (curve.Length == 0) return 0f;
		if (rpm <= curve[0].RPM) return curve[0].Torque;
		for (int i = 1; i < curve.Length; i++)
			if (rpm <= curve[i].RPM)
				return Mathf.Lerp(curve[i - 1].Torque, curve[i].Torque, (rpm - curve[i - 1].RPM) / (curve[i].RPM - curve[i - 1].RPM));
		return curve[curve.Length - 1].Torque;
	}

	public void SetClimate(float snow, float outside)
	{
		Snow = snow;
		Outside = outside;
	}

	/// <summary>
	/// The saved state: only the id for a vehicle the player does not own, so the catalogue defaults
	/// stay for it.
	/// </summary>
	public object Data
	{
		get
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			d.Add("id", ID);
			// Stopping here keeps an unowned vehicle at its catalogue defaults, since the setter
			// reads ownership from the fires key and returns when it is missing.
			if (!Owned) return d;
			d.Add("fires", Fires);
			d.Add("mileage", Mileage);
			d.Add("fuel", Fuel);
			d.Add("water", Water);
			d.Add("suppressant", Suppressant);
			d.Add("dirt", Dirt);
			d.Add("paint", ActivePaint);
			d.Add("wheel", ActiveWheel);
			d.Add("pump", ActivePump);
			// Copied into new lists, so the saved dictionary does not follow later edits to the
			// array or to the disabled list.
			d.Add("accessories", new List<int>(Accessories));
			d.Add("disabled", new List<int>(_disabledUpgrades));
			// Alpha is not saved; the setter rebuilds the colour from three channels with alpha 1.
			d.Add("color", new List<float> { CustomColor.r, CustomColor.g, CustomColor.b });
			d.Add("depot", InDepot);
			d.Add("spawn", SpawnCell);
			d.Add("map", WorldMap);
			d.Add("snow", Snow);
			d.Add("outside", Outside);
			// The same dictionary object is stored, not a copy.
			d.Add("state", State);
			return d;
		}
		set
		{
			// The value must be an IDictionary; anything else leaves d null for the lines below.
			IDictionary d = value as IDictionary;
			// An entry without the fires key leaves every other field as it was.
			Owned = d.Contains("fires");
			if (!Owned) return;
			Fires = SSTools.GetDictInt("fires", d);
			Mileage = SSTools.GetDictInt("mileage", d);
			Fuel = SSTools.GetDictFloat("fuel", d);
			Water = SSTools.GetDictFloat("water", d);
			Suppressant = SSTools.GetDictFloat("suppressant", d);
			Dirt = SSTools.GetDictFloat("dirt", d);
			ActivePaint = SSTools.GetDictInt("paint", d);
			ActiveWheel = SSTools.GetDictInt("wheel", d);
			ActivePump = SSTools.GetDictInt("pump", d);
			IList acc = d["accessories"] as IList;
			// Copies only as many slots as both the saved list and the array hold, so a save with
			// fewer or more accessory types still loads; slots it does not cover keep their
			// values.
			for (int i = 0; i < acc.Count && i < Accessories.Length; i++)
				Accessories[i] = System.Convert.ToInt32(acc[i]);
			// Cleared first, so disabled IDs from an earlier load do not carry over.
			_disabledUpgrades.Clear();
			foreach (object o in d["disabled"] as IList)
				_disabledUpgrades.Add(System.Convert.ToInt32(o));
			IList c = d["color"] as IList;
			CustomColor = new Color(SSTools.GetFloat(c[0]), SSTools.GetFloat(c[1]), SSTools.GetFloat(c[2]));
			InDepot = SSTools.GetDictBool("depot", d);
			SpawnCell = SSTools.GetDictString("spawn", d);
			WorldMap = SSTools.GetDictString("map", d);
			Snow = SSTools.GetDictFloat("snow", d);
			Outside = SSTools.GetDictFloat("outside", d);
			State = d["state"] as IDictionary ?? new Dictionary<string, object>();
		}
	}
}
