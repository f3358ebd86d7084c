using UnityEngine;

/// <summary>
/// The vehicle's own script: its parts and accessories, its state and its controls.
/// </summary>
public class VehicleInputManager : MonoBehaviour
{
	public AccessoryProperties[] Accessories;
}
