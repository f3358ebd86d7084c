/// <summary>A car wash: driving in offers a wash.</summary>
public class IWCarwash : IWAsset
{
	protected override void OnPlayer(bool entered)
	{
		Game.OnCarwash(entered);
	}
}
