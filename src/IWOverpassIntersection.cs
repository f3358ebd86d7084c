/*
 * Picks which of six direction arrows to show on an overpass intersection cell. The choice depends
 * on the side a route enters, the side it leaves, and which other side is also an exit. Each group
 * of four tests is one case rotated through the four entry sides. Every test runs, so a later
 * match overrides an earlier one. If nothing matches, the arrow already shown stays.
 */
using UnityEngine;

public class IWOverpassIntersection : IWCell
{
	public GameObject ArrowRightOff;
	public GameObject ArrowRightOn;
	public GameObject ArrowLeftOn;
	public GameObject ArrowLeftOff;
	public GameObject ArrowStraightL;
	public GameObject ArrowStraightR;

	public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
	{
		GameObject go = null;

		// Turn arrows ending in On need the side opposite the exit to be an exit; those ending in
		// Off need the side opposite the entry to be one. For example, entering east and leaving
		// south gives ArrowLeftOn if north is an exit.
		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
			go = ArrowLeftOn;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
			go = ArrowLeftOn;
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
			go = ArrowLeftOn;
		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
			go = ArrowLeftOn;

		// When both sides qualify, this Off group runs later and wins, so east to south with both
		// north and west exits shows ArrowLeftOff.
		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWWest))
			go = ArrowLeftOff;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWEast))
			go = ArrowLeftOff;
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWSouth))
			go = ArrowLeftOff;
		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWNorth))
			go = ArrowLeftOff;

		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
			go = ArrowRightOn;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
			go = ArrowRightOn;
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
			go = ArrowRightOn;
		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
			go = ArrowRightOn;

		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
			go = ArrowRightOff;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
			go = ArrowRightOff;
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
			go = ArrowRightOff;
		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
			go = ArrowRightOff;

		// For straight routes, ArrowStraightR needs the side counter-clockwise from the entry (in
		// the order north, east, south, west) to be an exit, and ArrowStraightL needs the
		// clockwise side. If both are exits, L wins.
		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWEast))
			go = ArrowStraightR;
		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWNorth))
			go = ArrowStraightR;
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWWest))
			go = ArrowStraightR;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWSouth))
			go = ArrowStraightR;

		if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
			go = ArrowStraightL;
		if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
			go = ArrowStraightL;
		if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
			go = ArrowStraightL;
		if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
			go = ArrowStraightL;

		// The old arrow is hidden before the new one is shown, so the same arrow stays shown.
		if (go != null)
		{
			if (_activeDirectionArrow)
				_activeDirectionArrow.SetActive(false);
			go.SetActive(true);
			_activeDirectionArrow = go;
		}
	}
}
