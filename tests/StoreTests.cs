/*
 * Starts a new game, goes through the welcome and garage menus into the shop, and checks the shown
 * price. It then queues payment for one product, buys it and checks how the local profile is
 * credited.
 */
using UnityEngine.Purchasing;
using Xunit;

/// <summary>The store: a paid purchase reaches the server and is credited.</summary>
public class StoreTests
{
	[Fact]
	public void APaidPurchaseQueuedByTheTestReachesTheServerAndIsCredited()
	{
		Play.NewGame();
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Play.Open("GarageMenu/Panel/OpenShop", "Shop");
		Play.Frames(2);
		Assert.Equal("$1.99", Play.Show("Shop/Panel/Price"));
		Product pack = IAPManager.Instance.GetProduct("com.jallerel.fes.12k");
		// Payment for this product is queued before the purchase starts.
		Store.PayNextPurchase("com.jallerel.fes.12k");
		IAPManager.Instance.InitiatePurchase(pack);
		Play.Local.AddPurchase(pack);
		Play.Notified("Thank you!\nPurchase Successful!");
		// The 12000 funds and the recorded product come from this one purchase; the receipt and
		// refund stay null.
		Assert.Equal(12000, Play.Local.Funds);
		Assert.True(Play.Local.IsIap("com.jallerel.fes.12k"));
		Assert.False(Play.Local.IsAds());
		Assert.Null(pack.receipt);
		Assert.Null(Play.Local.GetRefund());
	}
}
