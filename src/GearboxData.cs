/*
 * Asset holding a gearbox's gear ratios, final drive and shift time, creatable from the asset
 * menu.
 */
using UnityEngine;

[CreateAssetMenu()]
public class GearboxData : ScriptableObject {
    public string Name;
    [SerializeField, HideInInspector] public float[] Gears;

	public float FinalDrive;
	public float ShiftTime = 0.7f;
}
