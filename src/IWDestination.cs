/// <summary>A place a route can lead to: its cell, its kind and the asset there once loaded.</summary>
public class IWDestination
{
	public string Cell;
	public IWDestinationType Type;
	public IWAsset Asset;
}
