using UnityEngine;

/// <summary>
/// A toll gate, or a ferry when Ferry: its barrier opens once paid; the price is PriceInAdValue ad
/// values.
/// </summary>
public class IWTollGate : IWAsset
{
	public bool Ferry;
	public int PriceInAdValue = 1;
	public GameObject Barrier;

	protected override void OnPlayer(bool entered)
	{
		Game.OnTollGate(entered, this);
	}

	public void Open()
	{
		Barrier.SetActive(false);
	}
}
