using UnityEngine.Purchasing;
using Xunit;

/// <summary>The store and its stand-in: purchases answer unpaid, and the receipt check stays in force.</summary>
public class StoreTests
{
	static Product OpenShopOn(string id)
	{
		Play.NewGame();
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Play.Open("GarageMenu/Panel/OpenShop", "Shop");
		Play.Frames(2);
		Assert.Equal("$1.99", Play.Show("Shop/Panel/Price"));
		return IAPManager.Instance.GetProduct(id);
	}

	[Fact]
	public void APurchaseIsAnsweredUnpaidAndAPaidOneStillFailsTheReceiptCheck()
	{
		Product pack = OpenShopOn("com.jallerel.fes.12k");
		Play.Do("press Shop/Panel/BuyIAP");
		Play.Notified("Please wait...");
		Assert.Null(pack.receipt);

		Store.PayNextPurchase("com.jallerel.fes.12k");
		Play.Do("press Shop/Panel/BuyIAP");
		Assert.NotNull(pack.receipt);
		Assert.Null(Play.Local.GetPurchase());
		Play.Frames(10);
		Assert.Equal(0, Play.Local.Funds);
		Play.Do("press Shop/Panel/Restore");
	}

	[Fact]
	public void APaidPurchaseQueuedByTheTestReachesTheServerAndIsCredited()
	{
		Product pack = OpenShopOn("com.jallerel.fes.12k");
		Store.PayNextPurchase("com.jallerel.fes.12k");
		IAPManager.Instance.InitiatePurchase(pack);
		Play.Local.AddPurchase(pack);
		Play.Notified("Thank you!\nPurchase Successful!");
		Assert.Equal(12000, Play.Local.Funds);
		Assert.True(Play.Local.IsIap("com.jallerel.fes.12k"));
		Assert.False(Play.Local.IsAds());
		Assert.Null(pack.receipt);
		Assert.Null(Play.Local.GetRefund());
	}
}
