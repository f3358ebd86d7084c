/// <summary>A water hydrant: stopping by it offers to fill the water tank.</summary>
public class IWHydrant : IWAsset
{
	protected override void OnPlayer(bool entered)
	{
		Game.OnWaterHydrant(entered);
	}
}
