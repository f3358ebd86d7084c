/*
 * Tracks achievements from named progress values. Callers push values through SetProgress or
 * AddProgress, and the manager stores each value under its key and passes it to every achievement
 * registered for that key, which checks its own threshold. Completion is recorded in a local
 * unlocked list and, when Play Games services are on, sent to that platform as an unlock or as
 * step increments. Progress and unlocked IDs round-trip through Serialize and DeSerialize, and
 * DeSerialize must run before Initialize, because achievement constructors read the unlocked list
 * and saved progress while they are built.
 */
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Base achievement, completed by a qualifying value reported under its first key; _completed
/// latches once true.
/// </summary>
public class Achievement
{
	protected string[] _keys;
	protected bool _completed;
	
    private string _id;
    
	public Achievement(string[] keys)
	{
		_keys = keys;
	}

	public Achievement(string id, string[] keys)
	{
		_id = id;
		_keys = keys;
		
		// Reads the manager's unlocked list, so saved state must already be loaded; an achievement
		// already unlocked here is never registered by Add.
		_completed = IsAchievementUnlocked();
	}
	
	public string[] Keys
	{
		get { return _keys; }
	}
	
	public bool Unlocked
	{
		get { return _completed; }
	}
	
	public string ID
	{
		get { return _id; }
	}		
	
	public virtual void Reset()
	{
	
	}
	
	/// <summary>
	/// The manager calls this with a key's saved value during registration, so stored progress can
	/// complete the achievement before any new report.
	/// </summary>
	public virtual void Initialize(string key, object arg)
	{
		Report(key, arg);
	}
	
	public virtual void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}
		
		// Only the first key counts. A bool completes on true and an int on 1 or more. A float is
		// rounded first, so 0.6 completes and 0.4 does not, and any other type, such as a long or
		// double, changes nothing.
		if (key == _keys[0])
		{
			if (args is bool)
			{
				_completed = (bool)args;
				
				if (_completed) UnlockAchievement();
			}
			else if (args is int)
			{
				_completed = System.Convert.ToInt32(args) >= 1;

				if (_completed) UnlockAchievement();
			}			
			else if (args is float)
			{
				_completed = System.Convert.ToInt32(args) >= 1;

				if (_completed) UnlockAchievement();
			}
		}
	}
	
	public virtual void UnlockAchievement()
	{
		AchievementManager.Instance.UnlockAchievement(this);
	}
	
	protected void IncrementAchievement(int steps, int current, int total)
	{
		// Zero steps are dropped, so no empty increment reaches the manager or the services.
		if (steps == 0)
		{
			return;
		}
		
		AchievementManager.Instance.IncrementAchievement(this, steps, current, total);
	}
	
	protected bool IsAchievementUnlocked()
	{
		return AchievementManager.Instance.IsAchievementUnlocked(this);
	}
}

/// <summary>
/// A running count under the first key, reported as step increments until it reaches _total.
/// </summary>
public class IncrementalAchievement : Achievement
{
	protected int _total;
	protected int _current;
	
	public IncrementalAchievement(string[] keys)
		: base(keys)
	{
	}
	
	public IncrementalAchievement(string[] keys, int total)
		: base(keys)
	{
		_total = total;
	}
	
	public IncrementalAchievement(string id, string[] keys, int total)
		: base(id, keys)
	{
		_total = total;
		
		// When not already unlocked, the start count comes from the services' current steps or,
		// offline, from the first key's saved value; a count at the total marks it complete.
		if (!_completed)
		{
			_current = AchievementManager.Instance.GetAchievementProgress(this);
			_completed = _current >= _total;
		}
	}
	
	public int Total
	{
		get { return _total; }
	}		
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}		
		
		// Values are absolute counts: only the growth since the last report is sent as steps, and
		// a lower value is ignored. With _current 3 and _total 5, reporting 5 gives diff 2 and
		// completes the achievement, and the manager's check 2 + 3 >= 5 records the unlock.
		if (key == _keys[0])
		{
			int tmp = System.Convert.ToInt32(args);
			int diff = tmp - _current;
			
			if (diff >= 0)
			{
				_completed = tmp >= _total;
				
				// Completion goes through IncrementAchievement, not UnlockAchievement, and
				// _current changes only afterwards, so the manager sees the count from before this
				// report.
				IncrementAchievement(diff, _current, _total);
				
				_current = tmp;
			}
		}
	}
	
	public override void UnlockAchievement()
	{
		// With no steps left (saved progress at the total) it is unlocked outright.
		if (_current >= _total) base.UnlockAchievement();
		else IncrementAchievement(_total - _current, _current, _total);
	}
}

#region Achievement_FirstFire

public class Achievement_FirstFire : Achievement
{
	public Achievement_FirstFire()
		: base("YOUR_ACHIEVEMENT_ID_FIRST_FIRE", new[]{"fires" })
	{
	
	}                       
}

#endregion

#region Achievement_5Fires

public class Achievement_5Fires : IncrementalAchievement
{
	public Achievement_5Fires()
		: base("YOUR_ACHIEVEMENT_ID_5_FIRES", new[]{"fires" }, 5)
	{
	
	}
}

#endregion

#region Achievement_25Fires

public class Achievement_25Fires : IncrementalAchievement
{
	public Achievement_25Fires()
		: base("YOUR_ACHIEVEMENT_ID_25_FIRES", new[]{"fires" }, 25)
	{
	
	}
}

#endregion

#region Achievement_50Fires

public class Achievement_50Fires : IncrementalAchievement
{
	public Achievement_50Fires()
		: base("YOUR_ACHIEVEMENT_ID_50_FIRES", new[]{"fires" }, 50)
	{
	
	}
}

#endregion

#region Achievement_100Fires

public class Achievement_100Fires : IncrementalAchievement
{
	public Achievement_100Fires()
		: base("YOUR_ACHIEVEMENT_ID_100_FIRES", new[]{"fires" }, 100)
	{
	
	}
}

#endregion

#region Achievement_WaterDroplets

public class Achievement_WaterDroplets : Achievement
{
	public Achievement_WaterDroplets()
		: base("YOUR_ACHIEVEMENT_ID_WATER_DROPLETS", new[]{"water" })
	{
	
	}	
	
	/// <summary>
	/// Unlocks once a single water report reaches 1000, with no partial steps sent; the other water
	/// and vehicle achievements differ only in their threshold.
	/// </summary>
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}		
		
		if (key == Keys[0])
		{
			int tmp = System.Convert.ToInt32(args);
			
			if (tmp >= 1000)
			{
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}

#endregion

#region Achievement_ItsRaining

public class Achievement_ItsRaining : Achievement
{
	public Achievement_ItsRaining()
		: base("YOUR_ACHIEVEMENT_ID_ITS_RAINING", new[]{"water" })
	{
	
	}	
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}		
		
		if (key == Keys[0])
		{
			int tmp = System.Convert.ToInt32(args);
			
			if (tmp >= 10000)
			{
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}

#endregion

#region Achievement_WallOfWater

public class Achievement_WallOfWater : Achievement
{
	public Achievement_WallOfWater()
		: base("YOUR_ACHIEVEMENT_ID_WALL_OF_WATER", new[]{"water" })
	{
	
	}	
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}		
		
		if (key == Keys[0])
		{
			int tmp = System.Convert.ToInt32(args);
			
			if (tmp >= 100000)
			{
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}

#endregion

#region Achievement_Hydrant

public class Achievement_Hydrant : Achievement
{
	public Achievement_Hydrant()
		: base("YOUR_ACHIEVEMENT_ID_HYDRANTS", new[]{"hydrant" })
	{
	
	}	
}

#endregion

#region Achievement_Polished

public class Achievement_Polished : Achievement
{
	public Achievement_Polished()
		: base("YOUR_ACHIEVEMENT_ID_POLISHED", new[]{"washed" })
	{
	
	}	
}

#endregion

#region Achievement_MyColor

public class Achievement_MyColor : Achievement
{
	public Achievement_MyColor()
		: base("YOUR_ACHIEVEMENT_ID_MY_COLOR", new[]{"color" })
	{
	
	}	
}

#endregion

#region Achievement_Suppressant

public class Achievement_Suppressant : Achievement
{
	public Achievement_Suppressant()
		: base("YOUR_ACHIEVEMENT_ID_SUPPRESSANT", new[]{"suppressant" })
	{
	
	}	
}

#endregion

#region Achievement_NewHoses

public class Achievement_NewHoses : Achievement
{
	public Achievement_NewHoses()
		: base("YOUR_ACHIEVEMENT_ID_NEW_HOSES", new[]{"hoses" })
	{
	
	}	
}

#endregion

#region Achievement_DualTurbine

public class Achievement_DualTurbine : Achievement
{
	public Achievement_DualTurbine()
		: base("YOUR_ACHIEVEMENT_ID_DUAL_TURBINE", new[]{"turbine" })
	{
	
	}	
}

#endregion

#region Achievement_HighPressure

public class Achievement_HighPressure : Achievement
{
	public Achievement_HighPressure()
		: base("YOUR_ACHIEVEMENT_ID_HIGH_PRESSURE", new[]{"pressure" })
	{
	
	}	
}

#endregion

#region Achievement_FreshLights

public class Achievement_FreshLights : Achievement
{
	public Achievement_FreshLights()
		: base("YOUR_ACHIEVEMENT_ID_FRESH_LIGHTS", new[]{"beacons" })
	{
	
	}	
}

#endregion

#region Achievement_DoubleForce

public class Achievement_DoubleForce : Achievement
{
	public Achievement_DoubleForce()
		: base("YOUR_ACHIEVEMENT_ID_DOUBLE_FORCE", new[]{"vehicles" })
	{
	
	}	
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}		
		
		if (key == Keys[0])
		{
			int tmp = System.Convert.ToInt32(args);
			
			if (tmp >= 2)
			{
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}

#endregion

#region Achievement_TriplePower

public class Achievement_TriplePower : Achievement
{
	public Achievement_TriplePower()
		: base("YOUR_ACHIEVEMENT_ID_TRIPLE_POWER", new[]{"vehicles" })
	{
	
	}	
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}		
		
		if (key == Keys[0])
		{
			int tmp = System.Convert.ToInt32(args);
			
			if (tmp >= 3)
			{
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}

#endregion

#region Achievement_FourOfAKind

public class Achievement_FourOfAKind : Achievement
{
	public Achievement_FourOfAKind()
		: base("YOUR_ACHIEVEMENT_ID_FOUR_OF_A_KIND", new[]{"vehicles" })
	{
	
	}	
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}		
		
		if (key == Keys[0])
		{
			int tmp = System.Convert.ToInt32(args);
			
			if (tmp >= 4)
			{
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}

#endregion

#region Achievement_MyFive

public class Achievement_MyFive : Achievement
{
	public Achievement_MyFive()
		: base("YOUR_ACHIEVEMENT_ID_MY_FIVE", new[]{"vehicles" })
	{
	
	}	
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}		
		
		if (key == Keys[0])
		{
			int tmp = System.Convert.ToInt32(args);
			
			if (tmp >= 5)
			{
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}

#endregion

#region Achievement_Traveler

public class Achievement_Traveler : IncrementalAchievement
{
	public Achievement_Traveler()
		: base("YOUR_ACHIEVEMENT_ID_TRAVELER", new[]{"distance" }, 100)
	{
	
	}
}

#endregion

#region Achievement_Explorer

public class Achievement_Explorer : IncrementalAchievement
{
	public Achievement_Explorer()
		: base("YOUR_ACHIEVEMENT_ID_EXPLORER", new[]{"distance" }, 1000)
	{
	
	}
}

#endregion

#region Achievement_NoNeedForWater

public class Achievement_NoNeedForWater : Achievement
{
	public Achievement_NoNeedForWater()
		: base("YOUR_ACHIEVEMENT_ID_NO_NEED_FOR_WATER", new[]{"all_suppressant" })
	{
	
	}	
}

#endregion

#region Achievement_FillUp

public class Achievement_FillUp : Achievement
{
	public Achievement_FillUp()
		: base("YOUR_ACHIEVEMENT_ID_FILL_UP", new[]{"fuel" })
	{
	
	}	
}

#endregion

#region Achievement_AllEmergencies

/// <summary>
/// Keeps the latest value for each of the three keys and unlocks when all three are at least 1, in
/// any order; saved values are replayed key by key during Add.
/// </summary>
public class Achievement_AllEmergencies : Achievement
{
	private int _cat1;
	private int _cat2;
	private int _cat3;
	
	public Achievement_AllEmergencies()
		: base("YOUR_ACHIEVEMENT_ID_ALL_EMERGENCIES", new[]{"cat1", "cat2", "cat3" })
	{
	
	}
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}
		
		if (key == "cat1")
		{
			_cat1 = System.Convert.ToInt32(args);
		}
		else if (key == "cat2")
		{
			_cat2 = System.Convert.ToInt32(args);
		}
		else if (key == "cat3")
		{
			_cat3 = System.Convert.ToInt32(args);
		}
		
		if (_cat1 >= 1 && _cat2 >= 1 && _cat3 >= 1)
		{
			_completed = true;
			UnlockAchievement();
		}
	}
}

#endregion

#region Achievement_Firefighter

/// <summary>
/// Unlocks after nine more fires than a stored baseline, and any hydrant or suppressant report
/// clears that baseline; the baseline is kept in the manager's progress under this achievement's
/// ID, so it is saved with other progress.
/// </summary>
public class Achievement_Firefighter : Achievement
{
	private int begin;
	
	public Achievement_Firefighter()
		: base("YOUR_ACHIEVEMENT_ID_FIREFIGHTER", new[]{"fires", "hydrant", "suppressant" })
	{
		begin = AchievementManager.Instance.GetIntProgress("YOUR_ACHIEVEMENT_ID_FIREFIGHTER");
	}
	
	/// <summary>
	/// Left empty so saved counts are not replayed during Add; the constructor restores the
	/// baseline instead.
	/// </summary>
	public override void Initialize(string key, object arg)
	{
	}
	
	public override void Report(string key, object args)
	{
		if (_completed)
		{
			return;
		}
		
		if (key == "hydrant")
		{
			begin = 0;
			AchievementManager.Instance.TrackProgress("YOUR_ACHIEVEMENT_ID_FIREFIGHTER", begin);
		}
		else if (key == "suppressant")
		{
			begin = 0;
			AchievementManager.Instance.TrackProgress("YOUR_ACHIEVEMENT_ID_FIREFIGHTER", begin);
		}
		else if (key == "fires")
		{
			int tmp = System.Convert.ToInt32(args);
			
			// A cleared baseline takes the current fire count; a count of 0 leaves it cleared
			// until the next report. With a baseline of 12, reaching 21 gives diff 9 and unlocks.
			if (begin == 0)
			{
				begin = tmp;
				AchievementManager.Instance.TrackProgress("YOUR_ACHIEVEMENT_ID_FIREFIGHTER", begin);
			}
			else
			{
				int diff = tmp - begin;	
				
				if (diff >= 9)
				{
					_completed = true;
					UnlockAchievement();
				}
			}
		}
	}
}

#endregion

/// <summary>
/// A lazily created singleton. _incomplete maps each key to the achievements listening for it, so
/// an achievement with several keys sits in several lists.
/// </summary>
public class AchievementManager
{
	private static AchievementManager _instance;
	
	private Dictionary<string, BetterList<Achievement>> _incomplete = 
		new Dictionary<string, BetterList<Achievement>>();
	
	private SSTools.CallbackArg _unlockCallback;
	/// <summary>
	/// _progress holds the latest value per key, both stat keys and the firefighter baseline;
	/// _unlocked holds the IDs recorded locally.
	/// </summary>
	private List<string> _unlocked = new List<string>();
	private Dictionary<string, object> _progress = new Dictionary<string, object>();
	
	private bool _services;
	
	public static AchievementManager Instance
	{
		get 
		{
			if (_instance == null)
			{
				_instance = new AchievementManager();
			}
			
			return _instance; 
		}
	}
	
	public SSTools.CallbackArg UnlockCallback 
	{
		set
		{
			_unlockCallback = value;
		}
	}	
	
	private AchievementManager()
	{
	}
	
	/// <summary>
	/// Rebuilds every listener list from scratch, so each constructor sees whatever unlocked list
	/// and progress are loaded at this point.
	/// </summary>
	public void Initialize(bool services)
	{
		_services = services;
		
		_incomplete.Clear();

		Add(new Achievement_5Fires());
		Add(new Achievement_25Fires());
		Add(new Achievement_100Fires());
		Add(new Achievement_50Fires());
		Add(new	Achievement_AllEmergencies());
		Add(new Achievement_DoubleForce());
		Add(new Achievement_DualTurbine());
		Add(new Achievement_Explorer());
		Add(new Achievement_FillUp());
		Add(new Achievement_Firefighter());
		Add(new Achievement_FirstFire());
		Add(new Achievement_FourOfAKind());
		Add(new Achievement_FreshLights());
		Add(new Achievement_HighPressure());
		Add(new Achievement_Hydrant());
		Add(new Achievement_ItsRaining());
		Add(new Achievement_MyColor());
		Add(new Achievement_MyFive());
		Add(new Achievement_NewHoses());
		Add(new Achievement_NoNeedForWater());
		Add(new Achievement_Polished());
		Add(new Achievement_Suppressant());
		Add(new Achievement_Traveler());
		Add(new Achievement_TriplePower());
		Add(new Achievement_WallOfWater());
		Add(new Achievement_WaterDroplets());	
	}
	
	/// <summary>
	/// An achievement that is already unlocked is reported again and never registered. Otherwise it
	/// is registered under each key in turn, after first receiving that key's saved value. If that
	/// completes it, the remaining keys only repeat the unlock, which LocalUnlock deduplicates, and
	/// the lists for earlier keys keep it while it ignores further reports.
	/// </summary>
	public void Add(Achievement a)
	{
		if (a.Unlocked)
		{
			a.UnlockAchievement();
			return;
		}

		BetterList<Achievement> list = null;
		
		for (int i=0; i<a.Keys.Length; i++)
		{						
			string k = a.Keys[i];
			
			if (_incomplete.ContainsKey(k))
			{
				list = _incomplete[k];
			}
			else
			{
				list = new BetterList<Achievement>();
				_incomplete.Add(k, list);
			}
			
			InitializeAchievement(a, k);

			if (!a.Unlocked)
			{
				list.Add(a);
			}
			else
			{
				UnlockAchievement(a);
			}
		}
	}
	
	/// <summary>
	/// Adds to the stored value instead of replacing it: with 3 saved under fires, adding 2 stores
	/// and reports 5. A stored float is rounded to an int first.
	/// </summary>
	public void AddProgress(string key, int value)
	{
		if (_progress.ContainsKey(key))
		{
			value += System.Convert.ToInt32(_progress[key]);
		}		
		
		SetProgress(key, value);
	}
	
	/// <summary>
	/// Keeps fractions, so 0.4 + 0.4 accumulates as 0.8; incremental achievements round the stored
	/// float with Convert.ToInt32.
	/// </summary>
	public void AddProgress(string key, float value)
	{
		if (_progress.ContainsKey(key))
		{		
			value += (float)System.Convert.ToDouble(_progress[key]);
		}
		
		SetProgress(key, value);
	}

	/// <summary>
	/// The value is stored before any listener is notified, so it is saved even when no achievement
	/// uses the key.
	/// </summary>
	public void SetProgress(string key, object args)
	{
		TrackProgress(key, args);
		
		if (_incomplete.ContainsKey(key))
		{
			BetterList<Achievement> list = _incomplete[key];
			
			for (int i=0; i<list.Count; i++)
			{
				bool unlocked = list[i].Unlocked;
				list[i].Report(key, args);
				
				// An unlocked achievement stays in the list, so the callback fires only on the
				// report that unlocked it.
				if (_unlockCallback != null && !unlocked && list[i].Unlocked)
				{
					_unlockCallback.Invoke(list[i]);
				}
			}
		}
	}
	
	public int GetIntProgress(string key)
	{
		if (_progress.ContainsKey(key))
		{
			return System.Convert.ToInt32(_progress[key]);
		}
		
		return 0;
	}
	
	public void TrackProgress(string key, object args)
	{	
		if (_progress.ContainsKey(key))
		{	
			_progress[key] = args;
		}
		else
		{	
			_progress.Add(key, args);
		}
	}
	
	private void InitializeAchievement(Achievement a, string key)
	{
		if (_progress.ContainsKey(key))
		{		
			a.Initialize(key, _progress[key]);
		}
	}
	
	/// <summary>
	/// Returns the live progress dictionary and unlocked list, not copies, and leaves out either
	/// one while it is empty.
	/// </summary>
	public System.Collections.IDictionary Serialize()
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		
		if (_progress.Count > 0)
		{
			dic.Add("progress", _progress);
		}
		
		if (_unlocked.Count > 0)
		{
			dic.Add("unlocked", _unlocked);
		}
		
		return dic;
	}
	
	/// <summary>
	/// Each section replaces its store only when present, so a missing section keeps the current
	/// data. Progress keys must be strings, and unlocked entries that are not strings become null.
	/// </summary>
	public void DeSerialize(System.Collections.IDictionary d)
	{
		if (d == null)
		{
			return;
		}
		
		if (d.Contains("progress"))
		{
			_progress.Clear();

			
			System.Collections.IDictionary prog = d["progress"] as System.Collections.IDictionary;
			foreach (string k in prog.Keys)
			{
				_progress.Add(k, prog[k]);
			}
		}
		
		if (d.Contains("unlocked"))
		{
			_unlocked.Clear();
			
			System.Collections.IList unlocked = d["unlocked"] as System.Collections.IList;
			
			for (int i=0; i<unlocked.Count; i++)
			{
				_unlocked.Add(unlocked[i] as string);
			}
		}
	}
	
	private void LocalUnlock(string id)
	{
		if (!_unlocked.Contains(id))
		{
			_unlocked.Add(id);
		}
	}
	
	public bool IsAchievementUnlocked(Achievement a)
	{
		return _unlocked.Contains(a.ID);
	}
	
	/// <summary>
	/// After this, Initialize must run again before reports reach any achievement.
	/// </summary>
	public void Clear()
	{
		_progress.Clear();
		_unlocked.Clear();
		_incomplete.Clear();
	}	

	/// <summary>
	/// Online, steps come from Play Games; offline, from the saved value of the achievement's first
	/// key, or 0 when there is none.
	/// </summary>
	public int GetAchievementProgress(Achievement a)
	{
		if (_services)
		{
			return PlayGamesPlatform.Instance.GetAchievement(a.ID).CurrentSteps;
		}
		else
		{
			int i = 0;
			
			if (_progress.ContainsKey(a.Keys[0]))
			{
				i = System.Convert.ToInt32(_progress[a.Keys[0]]);
			}
			
			return i;
		}
	}
	
	public void UnlockAchievement(Achievement a)
	{
		LocalUnlock(a.ID);
		
		if (_services)
		{
			PlayGamesPlatform.Instance.UnlockAchievement(a.ID, (bool success) => 
				{	
				});
		}
	}
	
	/// <summary>
	/// Records a local unlock when the increment reaches the total, for example 4 steps from 1 of
	/// 5. With services on, the steps are sent whether or not that happens.
	/// </summary>
	public void IncrementAchievement(Achievement a, int steps, int current, int total)
	{	
		if ((steps + current) >= total)
		{
			LocalUnlock(a.ID);
		}
		
		if (_services)
		{
			PlayGamesPlatform.Instance.IncrementAchievement(a.ID, steps, (bool success) => 
				{	
				});
		}
	}
}
