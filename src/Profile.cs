using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's identity towards the server: ID names the ledger, UniqueId the device, SaveKey signs
/// the save sent with the stats, StatSerial is the server's count of stats taken.
/// </summary>
public class Profile
{
	public string ID;
	public string UniqueId;
	public string SaveKey;
	public int StatSerial;

	List<Stats> _stats = new List<Stats>();

	public static Profile Create()
	{
		Profile p = new Profile();
		p.ID = Guid.NewGuid().ToString("N");
		p.UniqueId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
		p.SaveKey = Guid.NewGuid().ToString("N");
		return p;
	}

	public Stats AddStats()
	{
		Stats s = new Stats();
		_stats.Add(s);
		return s;
	}

	public Stats GetNextStats()
	{
		return _stats.Count > 0 ? _stats[0] : null;
	}

	public void RemoveStats(Stats s)
	{
		_stats.Remove(s);
	}

	public IDictionary Serialize()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		d.Add("id", ID);
		d.Add("uid", UniqueId);
		d.Add("key", SaveKey);
		d.Add("serial", StatSerial);
		List<object> stats = new List<object>();
		foreach (Stats s in _stats) stats.Add(s.StatDict);
		d.Add("stats", stats);
		return d;
	}

	public static Profile Deserialize(IDictionary d)
	{
		Profile p = new Profile();
		p.ID = SSTools.GetDictString("id", d);
		p.UniqueId = SSTools.GetDictString("uid", d);
		p.SaveKey = SSTools.GetDictString("key", d);
		p.StatSerial = SSTools.GetDictInt("serial", d);
		foreach (object o in d["stats"] as IList)
			p.AddStats().StatDict = o as IDictionary;
		return p;
	}
}
