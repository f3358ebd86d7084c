using System.Collections.Generic;

/// <summary>
/// A cell of the world map: where it is, its kind of road, the sides its roads leave by, its height,
/// its assets, and the cell object while it is loaded.
/// </summary>
public class IWCellData
{
	public int x, y;
	public string type;
	public IWDirection exits;
	public float altitude;
	public List<IWAssetData> assets = new List<IWAssetData>();
	public IWCell cell;
	public IWSublevel sublevel;

	public string Key { get { return x + "_" + y; } }
}

/// <summary>A named part of the world a cell belongs to (a district), shown in the debug label.</summary>
public class IWSublevel
{
	public string Name;
}
