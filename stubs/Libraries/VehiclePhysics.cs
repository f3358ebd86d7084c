// Stand-in for the vehicle physics library: the drivetrain as a plain kinematic model, its fuel
// tanks and the axles' suspension.
using UnityEngine;

public class FuelTank : MonoBehaviour
{
	public float tankCapacity = 100f;
	public float currentFuel = 100f;
}

public class Axles : MonoBehaviour
{
	public float frontSpring, rearSpring;
}

public class Drivetrain : MonoBehaviour
{
	public bool canStall;
	public float[] gearRatios = { -4f, 0f, 4f, 2.4f, 1.5f, 1f };
	public FuelTank[] fuelTanks = new FuelTank[0];
	/// <summary>Speed in metres per second.</summary>
	public float velo;
}
