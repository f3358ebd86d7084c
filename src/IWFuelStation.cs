/// <summary>A fuel station: driving in offers fuel.</summary>
public class IWFuelStation : IWAsset
{
	protected override void OnPlayer(bool entered)
	{
		Game.OnFuelStation(entered);
	}
}
