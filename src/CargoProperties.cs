/*
 * Holds a cargo's ID, prefab, trailer material and material slot, plus a settable data index.
 */
using UnityEngine;

public class CargoProperties : MonoBehaviour
{
	public int 				ID;
	public int				TrailerMaterialSlot;
	public Material 		TrailerMaterial;
	public GameObject		Prefab;

	private int 			_dataIdx;

	public int DataIdx
	{
		get{ return _dataIdx; } 
		set{ _dataIdx = value; }
	}
}
