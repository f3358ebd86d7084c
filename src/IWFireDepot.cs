/// <summary>The fire depot: driving in offers to end the drive there.</summary>
public class IWFireDepot : IWAsset
{
	protected override void OnPlayer(bool entered)
	{
		Game.EnterDepot(entered);
	}
}
