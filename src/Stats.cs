using System.Collections;
using System.Collections.Generic;

/// <summary>
/// What one drive added up: the vehicle, metres travelled, litres of fuel used and seconds played.
/// Queued in the profile until /stats/ has taken it.
/// </summary>
public class Stats
{
	public int VehicleId;
	public int Distance;
	public float Fuel;
	public int PlayTime;

	public IDictionary StatDict
	{
		get
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			d.Add("vehicle", VehicleId);
			d.Add("distance", Distance);
			d.Add("fuel", Fuel);
			d.Add("playtime", PlayTime);
			return d;
		}
		set
		{
			VehicleId = SSTools.GetDictInt("vehicle", value);
			Distance = SSTools.GetDictInt("distance", value);
			Fuel = SSTools.GetDictFloat("fuel", value);
			PlayTime = SSTools.GetDictInt("playtime", value);
		}
	}
}
