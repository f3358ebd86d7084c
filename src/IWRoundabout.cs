/*
 * Shows a roundabout direction arrow by picking one of four shared arrows from how far the exit is
 * from the entry, then turning it to face the entry side.
 */
using UnityEngine;

public class IWRoundabout : IWCell
{
	public GameObject[] Arrows;

	public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
	{
		float ym = 0;
		GameObject go = null;

		// Arrows[0] to Arrows[3] are the exits one to four quarter steps counter-clockwise from
		// the entry in compass order, with index 3 being the entry side itself. For example,
		// entering west and leaving east picks Arrows[1].
		if (cellentry == IWDirection.IWSouth)
		{
			if (cellexit == IWDirection.IWEast)
				go = Arrows[0];
			if (cellexit == IWDirection.IWNorth)
				go = Arrows[1];
			if (cellexit == IWDirection.IWWest)
				go = Arrows[2];
			if (cellexit == IWDirection.IWSouth)
				go = Arrows[3];
		}
		else if (cellentry == IWDirection.IWWest)
		{
			ym = 90;

			if (cellexit == IWDirection.IWSouth)
				go = Arrows[0];
			if (cellexit == IWDirection.IWEast)
				go = Arrows[1];
			if (cellexit == IWDirection.IWNorth)
				go = Arrows[2];
			if (cellexit == IWDirection.IWWest)
				go = Arrows[3];
		}
		else if (cellentry == IWDirection.IWNorth)
		{
			ym = 180;

			if (cellexit == IWDirection.IWWest)
				go = Arrows[0];
			if (cellexit == IWDirection.IWSouth)
				go = Arrows[1];
			if (cellexit == IWDirection.IWEast)
				go = Arrows[2];
			if (cellexit == IWDirection.IWNorth)
				go = Arrows[3];
		}
		else if (cellentry == IWDirection.IWEast)
		{
			ym = 270;

			if (cellexit == IWDirection.IWNorth)
				go = Arrows[0];
			if (cellexit == IWDirection.IWWest)
				go = Arrows[1];
			if (cellexit == IWDirection.IWSouth)
				go = Arrows[2];
			if (cellexit == IWDirection.IWEast)
				go = Arrows[3];
		}

		if (go != null)
		{
			if (_activeDirectionArrow)
				_activeDirectionArrow.SetActive(false);

			// The chosen arrow is moved under this cell and turned by 90 degrees per entry side,
			// from 0 for south through 270 for east.
			go.transform.parent = Transf;
			go.transform.localPosition = Vector3.zero;
			go.transform.localEulerAngles = new Vector3(0, ym, 0);

			go.SetActive(true);
			_activeDirectionArrow = go;
		}
	}
}
