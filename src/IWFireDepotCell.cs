using UnityEngine;

/// <summary>The fire depot's cell: where a truck in the depot starts, and arrows to and from the depot.</summary>
public class IWFireDepotCell : IWCell
{
	public Transform Spawn;

	public void ShowDepotEntryDirection(IWDirection side)
	{
		PointArrow(EntryArrow, side);
	}

	public void ShowDepotExitDirection(IWDirection side)
	{
		PointArrow(ExitArrow, side);
	}
}
