/// <summary>A fuel station's cell, with arrows into and out of the station.</summary>
public class IWFuelStationCell : IWCell
{
	public void ShowFuelEntryDirection(IWDirection side)
	{
		PointArrow(EntryArrow, side);
	}

	public void ShowFuelExitDirection(IWDirection side)
	{
		PointArrow(ExitArrow, side);
	}
}
