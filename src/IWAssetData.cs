using System.Collections;

/// <summary>
/// An asset placed in a cell by the world map: its kind (fire, depot, fuel, carwash, hydrant, toll,
/// ferry), the fire site's number, where it stands in the cell, and custom values.
/// </summary>
public class IWAssetData
{
	public string type;
	public int number;
	public float posx, posz;
	public object custom;

	public IWAssetData(IDictionary d)
	{
		type = SSTools.GetDictString("type", d);
		number = SSTools.GetDictInt("number", d);
		posx = SSTools.GetDictFloat("x", d);
		posz = SSTools.GetDictFloat("z", d);
		custom = d.Contains("custom") ? d["custom"] : null;
	}
}
