using UnityEngine;

/// <summary>A point of a road; Destinations are the points a car can drive on to from here.</summary>
public class TrafficWaypoint : MonoBehaviour
{
	public TrafficWaypoint[] Destinations = new TrafficWaypoint[0];

	public Transform Transf
	{
		get { return transform; }
	}
}
