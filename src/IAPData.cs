/*
 * Component holding two integer arrays, Vehicles and Items, set in the inspector.
 */
using UnityEngine;

public class IAPData : MonoBehaviour {
	public int[] Vehicles;
	public int[] Items;
}
