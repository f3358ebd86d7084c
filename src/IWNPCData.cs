using System.Collections.Generic;

/// <summary>A pedestrian target as the world map keeps it: its id, its place in the cell and the ids it leads to.</summary>
public class IWNPCData
{
	public int id;
	public int posx, posy, posz;
	public List<int> targets = new List<int>();

	public IWNPCData(int id)
	{
		this.id = id;
	}
}
