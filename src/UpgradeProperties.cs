using Ralrevia;

/// <summary>
/// An upgrade adds the torque curve and fuel consumption of its Engine, replaces the gearbox, or
/// enlarges the fuel tank by FuelTank litres.
/// </summary>
public class UpgradeProperties : ItemProperties
{
	public UpgradeProperties DependsOn;
	public EngineData Engine;
	public GearboxData Gearbox;
	public float FuelTank;
}
