/*
 * Reads a JSON map into cell records keyed "x_y" and turns the depot and fuel cells into
 * destinations. As the player moves, UpdatePlayerCell loads the square of cells within
 * ViewDistance around the player's cell, unloads the rest and links the road waypoints of adjacent
 * loaded cells. Each loaded cell is placed relative to the origin cell _ox/_oy, which
 * SetWorldOrigin can move. Routes are breadth-first searches over the map's exit flags. They work
 * on every map cell whether loaded or not, and FollowRoute reroutes when the player leaves the
 * path.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The open world: the map of cells read from the world map file, the cells loaded around the
/// player (the world origin kept on the player's cell), the destinations, and the routes to them
/// over the cells' roads. Events: OnCellChanged [cell, waypoint], OnPathUpdated route,
/// OnNextTarget [destination, route], OnTargetReached [destination, route].
/// </summary>
public class IWManager : MonoBehaviour
{
	public class IWRoutePoint
	{
		/// <summary>
		/// Map coordinates of one cell on the route, and the sides by which the route enters and
		/// leaves it.
		/// </summary>
		public int x, y;
		/// <summary>
		/// On the first point, entry is the side the search started from (0 for a start inside the
		/// cell). On the last point, exit stays 0.
		/// </summary>
		public IWDirection entry, exit;
	}

	public class IWRouteData
	{
		public List<IWRoutePoint> path;
		/// <summary>
		/// Index on path of the cell the player is in. SetRoute resets it to 0 and FollowRoute
		/// moves it forward.
		/// </summary>
		public int pathidx;
		public IWDestinationType type;
		public IWDestination target;
		/// <summary>
		/// Sides through which the target cell may be entered. The search checks it with a bitwise
		/// AND.
		/// </summary>
		public IWDirection access;
	}

	/// <summary>
	/// The order the search tries neighbours, so among equally short routes the one found first
	/// wins.
	/// </summary>
	static readonly IWDirection[] Sides = { IWDirection.IWNorth, IWDirection.IWEast, IWDirection.IWSouth, IWDirection.IWWest };

	public string SavePath = "Assets/Maps/world.json";
	public int ViewDistance = 1;
	/// <summary>Cell prefabs, named by the map's cell types.</summary>
	public GameObject[] CellPrefabs;
	/// <summary>Asset prefabs, named by the map's asset types.</summary>
	public GameObject[] AssetPrefabs;
	public Transform SpawnPoint;

	public SSTools.CallbackArg OnCellChanged, OnPathUpdated, OnNextTarget, OnTargetReached;

	static IWManager _instance;
	Dictionary<string, IWCellData> _cells = new Dictionary<string, IWCellData>();
	List<IWDestination> _destinations = new List<IWDestination>();
	IWRouteData _route;
	IWCell _playerCell;
	/// <summary>
	/// Map coordinates of the cell that sits at the world position origin.
	/// </summary>
	int _ox, _oy;
	bool _loaded;
	string _mapName;
	int _levelVersion;

	public static IWManager Instance { get { return _instance; } }
	public Dictionary<string, IWCellData> Cells { get { return _cells; } }
	public string MapName { get { return _mapName; } }
	public int LevelVersion { get { return _levelVersion; } }
	public IWRouteData RouteTarget { get { return _route; } }

	void Awake()
	{
		_instance = this;
	}

	/// <summary>Reads the map, "Assets/Maps/NAME.json" being Resources/Maps/NAME.json.</summary>
	public void LoadWorld(string path)
	{
		// For example "Assets/Maps/world.json" gives the name "world.json" and loads the resource
		// "Maps/world".
		_mapName = path.Substring(path.LastIndexOf('/') + 1);
		TextAsset asset = Resources.Load("Maps/" + MapName.Substring(0, MapName.LastIndexOf('.'))) as TextAsset;
		IDictionary map = MiniJSONSS.Json.Deserialize(asset.text) as IDictionary;
		_levelVersion = SSTools.GetDictInt("version", map);
		IDictionary cells = map["cells"] as IDictionary;
		foreach (string key in cells.Keys)
		{
			IDictionary c = cells[key] as IDictionary;
			IWCellData cd = new IWCellData();
			// The key is split at its first underscore, so "3_-2" gives x 3 and y -2.
			int p = key.IndexOf('_');
			cd.x = int.Parse(key.Substring(0, p));
			cd.y = int.Parse(key.Substring(p + 1));
			cd.type = SSTools.GetDictString("type", c);
			cd.exits = (IWDirection)SSTools.GetDictInt("exits", c);
			cd.altitude = SSTools.GetDictFloat("altitude", c);
			if (c.Contains("sublevel")) cd.sublevel = new IWSublevel { Name = SSTools.GetDictString("sublevel", c) };
			if (c.Contains("assets"))
				foreach (object a in c["assets"] as IList) cd.assets.Add(new IWAssetData(a as IDictionary));
			_cells.Add(key, cd);
			// Depot and fuel cells become destinations now. Their Asset is only filled while the
			// cell is loaded.
			if (cd.type == "depot") _destinations.Add(new IWDestination { Cell = key, Type = IWDestinationType.IWDestination3 });
			if (cd.type == "fuel") _destinations.Add(new IWDestination { Cell = key, Type = IWDestinationType.IWDestination4 });
		}
		_loaded = true;
	}

	/// <summary>The world is read and its minimap made.</summary>
	public bool IsReady()
	{
		// A missing minimap counts as ready.
		return _loaded && (IWMinimap.Instance == null || IWMinimap.Instance.IsReady());
	}

	IWCellData Data(int x, int y)
	{
		IWCellData cd;
		return _cells.TryGetValue(x + "_" + y, out cd) ? cd : null;
	}

	static void Step(IWDirection side, ref int x, ref int y)
	{
		if (side == IWDirection.IWNorth) y++;
		else if (side == IWDirection.IWSouth) y--;
		else if (side == IWDirection.IWEast) x++;
		else x--;
	}

	static IWDirection Opposite(IWDirection side)
	{
		// Every value other than North, South and West maps to East.
		return side == IWDirection.IWNorth ? IWDirection.IWSouth : side == IWDirection.IWSouth ? IWDirection.IWNorth
			: side == IWDirection.IWEast ? IWDirection.IWWest : IWDirection.IWEast;
	}

	/// <summary>Loads the cell (and its assets) at its place around the world origin, or returns it when loaded.</summary>
	public IWCell GetCell(int x, int y, float altitude, int quality, IWDirection dir)
	{
		IWCellData cd = Data(x, y);
		// A loaded cell is returned as it is, so calling this again for the same cell is harmless.
		if (cd.cell != null) return cd.cell;
		GameObject prefab = Array.Find(CellPrefabs, p => p.name == cd.type);
		// Horizontal position is the offset from the origin cell times the cell size; altitude
		// comes from the map.
		GameObject go = Instantiate(prefab, new Vector3((x - _ox) * IWCell.Size, altitude, (y - _oy) * IWCell.Size), Quaternion.identity);
		go.name = "Cell " + cd.Key;
		go.transform.SetParent(transform, true);
		cd.cell = go.GetComponent<IWCell>();
		cd.cell.Place(cd);
		foreach (IWAssetData ad in cd.assets)
		{
			GameObject ap = Array.Find(AssetPrefabs, p => p.name == ad.type);
			GameObject a = Instantiate(ap, cd.cell.Transf);
			a.transform.localPosition = new Vector3(ad.posx, 0, ad.posz);
			IWAsset asset = a.GetComponent<IWAsset>();
			if (asset != null) asset.Data = ad;
		}
		foreach (IWDestination d in _destinations)
			if (d.Cell == cd.Key) d.Asset = go.GetComponentInChildren<IWAsset>();
		// Linking runs after the cell is placed, so the neighbours' waypoints meet the new cell's.
		Link(cd, true);
		return cd.cell;
	}

	/// <summary>Joins the exits of a cell to its loaded neighbours' entries, or parts them.</summary>
	void Link(IWCellData cd, bool join)
	{
		foreach (IWDirection side in Sides)
		{
			int nx = cd.x, ny = cd.y;
			Step(side, ref nx, ref ny);
			IWCellData n = Data(nx, ny);
			// Only a road on both facing sides is joined; any other pair is left as it is.
			if (n == null || n.cell == null || !cd.cell.IsExit(side) || !n.cell.IsExit(Opposite(side))) continue;
			TrafficWaypoint entry, exit, nentry, nexit;
			cd.cell.Side(side, out entry, out exit);
			n.cell.Side(Opposite(side), out nentry, out nexit);
			// Each exit waypoint leads to the neighbour's entry waypoint, and parting clears both
			// exits to empty arrays.
			exit.Destinations = join ? new[] { nentry } : new TrafficWaypoint[0];
			nexit.Destinations = join ? new[] { entry } : new TrafficWaypoint[0];
		}
	}

	/// <summary>Unloads the cell unless it is in the player's view.</summary>
	public void ReleaseCell(IWCell c)
	{
		if (c == null || InView(c.Data)) return;
		// Parting must come before cd.cell is cleared, because Link reads the cell's waypoints
		// through it.
		Link(c.Data, false);
		c.Data.cell = null;
		foreach (IWDestination d in _destinations)
			if (d.Cell == c.GetKey()) d.Asset = null;
		Destroy(c.gameObject);
	}

	bool InView(IWCellData cd)
	{
		// A square test, so ViewDistance 1 keeps a 3 by 3 block. With no player cell nothing is in
		// view.
		return _playerCell != null && Math.Abs(cd.x - _playerCell.X) <= ViewDistance && Math.Abs(cd.y - _playerCell.Y) <= ViewDistance;
	}

	public bool IsCellVisible(string key)
	{
		IWCellData cd;
		return _cells.TryGetValue(key, out cd) && cd.cell != null && InView(cd);
	}

	/// <summary>Puts the world origin on the spawn cell, loads it and places SpawnPoint at its entry (or centre).</summary>
	public Vector3 InitializeSpawn(string key, IWDirection entry)
	{
		IWCellData cd;
		if (!_cells.TryGetValue(key, out cd)) return Vector3.zero;
		// The origin is set before loading, so the spawn cell lands at the world position origin.
		_ox = cd.x;
		_oy = cd.y;
		IWCell c = GetCell(cd.x, cd.y, cd.altitude, 0, entry);
		_spawnWaypoint = null;
		SpawnPoint.position = c.Transf.position;
		SpawnPoint.rotation = Quaternion.identity;
		// An entry of 0, or a side without a road, leaves the spawn at the cell's centre with no
		// waypoint.
		if (entry != 0 && c.IsExit(entry))
		{
			TrafficWaypoint wentry, wexit;
			c.Side(entry, out wentry, out wexit);
			_spawnWaypoint = wentry;
			SpawnPoint.position = wentry.Transf.position;
			SpawnPoint.rotation = wentry.Transf.rotation;
		}
		_spawnCell = c;
		return SpawnPoint.position;
	}

	IWCell _spawnCell;
	TrafficWaypoint _spawnWaypoint;

	public void InitializePlayer(IWPlayer player)
	{
		player.Initialize(_spawnCell, _spawnWaypoint);
	}

	/// <summary>The player is in a new cell: stream the cells around it and follow the route.</summary>
	public void UpdatePlayerCell(IWCell cell, TrafficWaypoint waypoint)
	{
		IWCell left = _playerCell;
		if (left != null && left != cell) left.HideDirectionArrow();
		_playerCell = cell;
		for (int x = cell.X - ViewDistance; x <= cell.X + ViewDistance; x++)
			for (int y = cell.Y - ViewDistance; y <= cell.Y + ViewDistance; y++)
			{
				IWCellData cd = Data(x, y);
				if (cd != null) GetCell(x, y, cd.altitude, 0, 0);
			}
		// ReleaseCell only changes the record's cell field and never adds or removes dictionary
		// entries, so this enumeration stays valid.
		foreach (IWCellData cd in _cells.Values)
			if (cd.cell != null && !InView(cd)) ReleaseCell(cd.cell);
		// Listeners hear of the new cell before the route is updated.
		if (OnCellChanged != null) OnCellChanged(new object[] { cell, waypoint });
		if (_route != null) FollowRoute(cell, left);
	}

	/// <summary>The side of the cell that touches the cell left, or 0 when they don't touch.</summary>
	static IWDirection EntrySide(IWCell cell, IWCell left)
	{
		if (left == null) return 0;
		foreach (IWDirection side in Sides)
		{
			int x = cell.X, y = cell.Y;
			Step(side, ref x, ref y);
			if (x == left.X && y == left.Y) return side;
		}
		return 0;
	}

	void FollowRoute(IWCell cell, IWCell left)
	{
		// A cell off the path gives -1, which is always below pathidx and leads to a reroute, just
		// as stepping back to an earlier cell does.
		int i = _route.path.FindIndex(p => p.x == cell.X && p.y == cell.Y);
		if (i < _route.pathidx)
		{
			IWRoutePoint last = _route.path[_route.path.Count - 1];
			// The new search starts from the side the player came in by and keeps the old end
			// cell, access and kind. If none is found the old route stays.
			IWRouteData again = FindRoute(cell, EntrySide(cell, left), last.x, last.y, _route.access, _route.type);
			if (again == null) return;
			again.target = _route.target;
			SetRoute(again);
			i = 0;
		}
		_route.pathidx = i;
		IWRoutePoint p = _route.path[i];
		if (OnPathUpdated != null) OnPathUpdated(_route);
		if (i < _route.path.Count - 1) cell.ShowDirectionArrow(p.entry, p.exit);
		else
		{
			IWRouteData reached = _route;
			// The route is cleared before OnTargetReached fires, so a handler can set the next
			// route.
			_route = null;
			cell.HideDirectionArrow();
			if (OnTargetReached != null) OnTargetReached(new object[] { reached.target, reached });
		}
	}

	/// <summary>
	/// The shortest way over the cells' roads from a cell to a cell, arriving through one of the
	/// access sides; null when there is none. A way may turn back through the side it came in by.
	/// </summary>
	IWRouteData FindRoute(IWCell from, IWDirection fromEntry, int x, int y, IWDirection access, IWDestinationType type)
	{
		if (from == null || Data(x, y) == null) return null;
		var prev = new Dictionary<string, string>();
		var queue = new Queue<string>();
		// A search state is cell plus entry side, "x_y_side". A cell can be reached once per side,
		// which allows a route to turn back through a cell.
		string start = from.X + "_" + from.Y + "_" + (int)fromEntry;
		prev[start] = null;
		queue.Enqueue(start);
		string found = null;
		while (queue.Count > 0 && found == null)
		{
			string s = queue.Dequeue();
			string[] f = s.Split('_');
			int cx = int.Parse(f[0]), cy = int.Parse(f[1]);
			IWDirection entry = (IWDirection)int.Parse(f[2]);
			// The start state matches the target whatever access is, so starting in the target
			// cell gives a one-point path.
			if (cx == x && cy == y && (s == start || (entry & access) != 0)) { found = s; break; }
			foreach (IWDirection side in Sides)
			{
				int nx = cx, ny = cy;
				Step(side, ref nx, ref ny);
				IWCellData n = Data(nx, ny);
				// A move needs an exit flag on this cell's side and on the neighbour's facing
				// side. Moving east from 2_3 gives the state "3_3_8", entered from the west.
				if ((Data(cx, cy).exits & side) == 0 || n == null || (n.exits & Opposite(side)) == 0) continue;
				string ns = nx + "_" + ny + "_" + (int)Opposite(side);
				if (prev.ContainsKey(ns)) continue;
				prev[ns] = s;
				queue.Enqueue(ns);
			}
		}
		if (found == null) return null;
		var path = new List<IWRoutePoint>();
		// The path is rebuilt backwards through prev, and each point's exit is the side opposite
		// the next point's entry.
		for (string s = found; s != null; s = prev[s])
		{
			string[] f = s.Split('_');
			IWRoutePoint p = new IWRoutePoint { x = int.Parse(f[0]), y = int.Parse(f[1]), entry = (IWDirection)int.Parse(f[2]) };
			if (path.Count > 0)
			{
				IWRoutePoint next = path[0];
				p.exit = Opposite(next.entry);
			}
			path.Insert(0, p);
		}
		return new IWRouteData { path = path, type = type, access = access };
	}

	static IWCell CellOf(TrafficWaypoint wp)
	{
		// With no waypoint, the route starts from the player's current cell.
		return wp != null ? wp.GetComponentInParent<IWCell>() : (IWPlayer.Instance != null ? IWPlayer.Instance.Cell : null);
	}

	public IWRouteData FindRouteToCell(int x, int y, IWDirection access, TrafficWaypoint from, IWDestinationType type, bool setRoute)
	{
		IWRouteData rd = FindRoute(CellOf(from), 0, x, y, access, type);
		if (rd == null) return null;
		rd.target = new IWDestination { Cell = x + "_" + y, Type = type };
		if (setRoute) SetRoute(rd);
		return rd;
	}

	public IWRouteData FindRouteToTarget(int x, int y, IWDirection access, IWDestinationType type, IWCell from)
	{
		// Unlike FindRouteToCell, this never makes the route the active one.
		IWRouteData rd = FindRoute(from, 0, x, y, access, type);
		if (rd != null) rd.target = new IWDestination { Cell = x + "_" + y, Type = type };
		return rd;
	}

	/// <summary>Routes to the nearest destinations of a kind, nearest first, at most count of them.</summary>
	public IWRouteData[] FindDestinationRoute(IWCell cell, TrafficWaypoint waypoint, IWDestinationType type, int count)
	{
		var routes = new List<IWRouteData>();
		IWCell from = cell != null ? cell : CellOf(waypoint);
		foreach (IWDestination d in _destinations)
		{
			if (d.Type != type) continue;
			IWCellData cd = _cells[d.Cell];
			// The destination cell's own exits serve as access, so any side with a road may be
			// used to arrive.
			IWRouteData rd = FindRoute(from, 0, cd.x, cd.y, cd.exits, type);
			if (rd == null) continue;
			rd.target = d;
			routes.Add(rd);
		}
		// Shorter paths come first. List.Sort is not stable, so equal lengths may come in any
		// order.
		routes.Sort((a, b) => a.path.Count - b.path.Count);
		// A count of 0 leaves an empty array.
		if (routes.Count > count) routes.RemoveRange(count, routes.Count - count);
		return routes.ToArray();
	}

	public void SetRoute(IWRouteData rd)
	{
		_route = rd;
		rd.pathidx = 0;
		if (OnNextTarget != null) OnNextTarget(new object[] { rd.target, rd });
	}

	public void ClearRoute()
	{
		_route = null;
	}

	public void HideDirectionArrows()
	{
		foreach (IWCellData cd in _cells.Values)
		{
			if (cd.cell == null) continue;
			cd.cell.HideDirectionArrow();
			IWFireDepotCell depot = cd.cell as IWFireDepotCell;
			if (depot) depot.ResetDirectionArrows();
			IWFuelStationCell fuel = cd.cell as IWFuelStationCell;
			if (fuel) fuel.ResetDirectionArrows();
		}
	}

	/// <summary>Moves the world so the cell is at the origin; returns how far everything moved.</summary>
	public Vector3 SetWorldOrigin(int x, int y)
	{
		// With the origin at 0_0 and a new origin of 2_1, loaded cells move by minus two cell
		// sizes in x and minus one in z.
		Vector3 shift = new Vector3((_ox - x) * IWCell.Size, 0, (_oy - y) * IWCell.Size);
		if (shift == Vector3.zero) return shift;
		_ox = x;
		_oy = y;
		foreach (IWCellData cd in _cells.Values)
			if (cd.cell != null) cd.cell.Transf.position += shift;
		return shift;
	}
}
