/// <summary>A depot mod; BurnModifier is the share it adds to the furnace's burn speed.</summary>
public class DepotProperties : ItemProperties
{
	public DepotProperties DependsOn;
	public float BurnModifier;
}
