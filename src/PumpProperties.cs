/// <summary>A pump upgrade adding LPS litres per second to the vehicle's own pump.</summary>
public class PumpProperties : ItemProperties
{
	public PumpProperties DependsOn;
	public float LPS;
}
