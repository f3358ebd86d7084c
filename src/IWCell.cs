using UnityEngine;

/// <summary>
/// A loaded cell of the world, 108 units square. Each side with a road has an entry and an exit
/// waypoint; DirectionArrow points the player towards the side a route leaves by. A depot's or a
/// fuel station's cell also has arrows into and out of the depot or station.
/// </summary>
public class IWCell : MonoBehaviour
{
	public const float Size = 108f;

	public TrafficWaypoint NorthEntry, NorthExit, EastEntry, EastExit, SouthEntry, SouthExit, WestEntry, WestExit;
	public GameObject DirectionArrow;
	public GameObject EntryArrow;
	public GameObject ExitArrow;

	protected GameObject _activeDirectionArrow;
	IWCellData _data;
	bool _loading = true;

	public int X { get { return _data.x; } }
	public int Y { get { return _data.y; } }
	public IWCellData Data { get { return _data; } }
	public Transform Transf { get { return transform; } }

	/// <summary>True from the cell's placing until its first frame has run.</summary>
	public bool IsLoading { get { return _loading; } }

	public void Place(IWCellData data)
	{
		_data = data;
		_loading = true;
		var exits = new System.Collections.Generic.List<TrafficWaypoint>();
		foreach (IWDirection d in new[] { IWDirection.IWNorth, IWDirection.IWEast, IWDirection.IWSouth, IWDirection.IWWest })
		{
			TrafficWaypoint entry, exit;
			Side(d, out entry, out exit);
			entry.gameObject.SetActive(IsExit(d));
			exit.gameObject.SetActive(IsExit(d));
			if (IsExit(d)) exits.Add(exit);
		}
		// Inside the cell a road leads from each side's entry to the other sides' exits.
		foreach (IWDirection d in new[] { IWDirection.IWNorth, IWDirection.IWEast, IWDirection.IWSouth, IWDirection.IWWest })
		{
			TrafficWaypoint entry, exit;
			Side(d, out entry, out exit);
			entry.Destinations = exits.FindAll(x => x != exit).ToArray();
		}
		foreach (IWNPCMovement npc in GetComponentsInChildren<IWNPCMovement>()) npc.SetVisible(true);
	}

	void Update()
	{
		_loading = false;
	}

	public string GetKey()
	{
		return _data.Key;
	}

	public bool IsExit(IWDirection side)
	{
		return (_data.exits & side) != 0;
	}

	public void Side(IWDirection side, out TrafficWaypoint entry, out TrafficWaypoint exit)
	{
		switch (side)
		{
			case IWDirection.IWNorth: entry = NorthEntry; exit = NorthExit; break;
			case IWDirection.IWEast: entry = EastEntry; exit = EastExit; break;
			case IWDirection.IWSouth: entry = SouthEntry; exit = SouthExit; break;
			default: entry = WestEntry; exit = WestExit; break;
		}
	}

	/// <summary>Whether the waypoint is one of the road's two points on that side.</summary>
	bool IsAt(IWDirection side, TrafficWaypoint wp)
	{
		TrafficWaypoint entry, exit;
		Side(side, out entry, out exit);
		return wp != null && (wp == entry || wp == exit);
	}

	public bool IsNorthEntry(TrafficWaypoint wp) { return IsAt(IWDirection.IWNorth, wp); }
	public bool IsEastEntry(TrafficWaypoint wp) { return IsAt(IWDirection.IWEast, wp); }
	public bool IsSouthEntry(TrafficWaypoint wp) { return IsAt(IWDirection.IWSouth, wp); }
	public bool IsWestEntry(TrafficWaypoint wp) { return IsAt(IWDirection.IWWest, wp); }

	public void GetAllTrafficEntries(BetterList<IWRoadData> entries, BetterList<IWRoadData> exits)
	{
		foreach (IWDirection d in new[] { IWDirection.IWNorth, IWDirection.IWEast, IWDirection.IWSouth, IWDirection.IWWest })
		{
			if (!IsExit(d)) continue;
			TrafficWaypoint entry, exit;
			Side(d, out entry, out exit);
			entries.Add(new IWRoadData(d, entry));
			exits.Add(new IWRoadData(d, exit));
		}
	}

	public void SuspendNPCs()
	{
		foreach (IWNPCMovement npc in GetComponentsInChildren<IWNPCMovement>()) npc.Suspend();
	}

	public void ResumeNPCs()
	{
		foreach (IWNPCMovement npc in GetComponentsInChildren<IWNPCMovement>()) npc.Resume();
	}

	/// <summary>Turns an arrow in this cell to point out through a side.</summary>
	protected void PointArrow(GameObject arrow, IWDirection side)
	{
		if (_activeDirectionArrow && _activeDirectionArrow != arrow) _activeDirectionArrow.SetActive(false);
		float y = side == IWDirection.IWEast ? 90 : side == IWDirection.IWSouth ? 180 : side == IWDirection.IWWest ? 270 : 0;
		arrow.transform.localEulerAngles = new Vector3(0, y, 0);
		arrow.SetActive(true);
		_activeDirectionArrow = arrow;
	}

	public virtual void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
	{
		PointArrow(DirectionArrow, cellexit);
	}

	/// <summary>Hides the route arrow and the arrows into and out of the depot or station.</summary>
	public void ResetDirectionArrows()
	{
		HideDirectionArrow();
		EntryArrow.SetActive(false);
		ExitArrow.SetActive(false);
	}

	public void HideDirectionArrow()
	{
		if (_activeDirectionArrow) _activeDirectionArrow.SetActive(false);
		_activeDirectionArrow = null;
	}
}
