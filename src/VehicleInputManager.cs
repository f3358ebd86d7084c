using UnityEngine;

/// <summary>
/// The vehicle's own script: its parts and accessories, its paint and dirt, its state and its
/// controls.
/// </summary>
public class VehicleInputManager : MonoBehaviour
{
	public AccessoryProperties[] Accessories;
	public GameObject[] ExteriorObjects;
	public GameObject[] InteriorObjects;
	public Material BodyMaterial;

	float[] _baseGears;
	float _dirt = 1f;

	/// <summary>1 is clean; the body's "_Dirt" shows the rest.</summary>
	public float Dirt
	{
		get { return _dirt; }
		set
		{
			_dirt = Mathf.Clamp01(value);
			BodyMaterial.SetFloat("_Dirt", 1f - _dirt);
		}
	}

	public void SetPaint(PaintProperties p)
	{
		SSTools.CopyMaterial(BodyMaterial, p.Mat);
	}

	/// <summary>
	/// Fits what the player chose for this vehicle: paint (the custom paint in its colour), the
	/// accessories, the dirt, and the enabled upgrades' gearbox and fuel tank.
	/// </summary>
	public void SetProperties(VehicleProperties vp, bool driving)
	{
		PaintProperties paint = vp.GetPaint() ?? vp.Paints[0];
		if (paint == vp.CustomPaint) paint.Mat.color = vp.CustomColor;
		SetPaint(paint);
		foreach (AccessoryProperties a in Accessories)
			a.Show(a.ID == vp.GetAccessory(a.Type));
		Dirt = vp.Dirt;

		Drivetrain dt = GetComponent<Drivetrain>();
		if (_baseGears == null) _baseGears = dt.gearRatios;
		dt.gearRatios = _baseGears;
		float tank = vp.Tank;
		foreach (UpgradeProperties u in vp.Upgrades)
		{
			if (!vp.IsUpgradeEnabled(u)) continue;
			if (u.Gearbox != null) dt.gearRatios = u.Gearbox.Gears;
			tank += u.FuelTank;
		}
		if (dt.fuelTanks.Length > 0) dt.fuelTanks[0].tankCapacity = tank;
	}

	/// <summary>Springs for the body's mass, the front and rear ones scaled by their factors.</summary>
	public void SetSuspensionProperties(float mass, float front, float rear)
	{
		Axles axles = GetComponent<Axles>();
		axles.frontSpring = mass * front * 5f;
		axles.rearSpring = mass * rear * 5f;
	}
}
