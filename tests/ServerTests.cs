using System.Collections;
using System.Collections.Generic;
using Xunit;

/// <summary>Each request family through APIManager against the server stand-in on loopback.</summary>
public class ServerTests
{
	static APIResponse Send(string url, Dictionary<string, object> args)
	{
		APIResponse got = null;
		APIManager.Instance.SendRequest(url, args, r => got = r, "ctx");
		for (int i = 0; i < 10 && got == null; i++) Host.Frames(1);
		Assert.NotNull(got);
		Assert.Equal("ctx", got.Context);
		return got;
	}

	static Dictionary<string, object> Args(string id, params object[] kv)
	{
		var d = new Dictionary<string, object> { { "id", id } };
		for (int i = 0; i < kv.Length; i += 2) d.Add((string)kv[i], kv[i + 1]);
		return d;
	}

	static string NewProfile()
	{
		Host.Start();
		return System.Guid.NewGuid().ToString("N");
	}

	[Fact]
	public void AdsAndPaymentsMoveFundsAndRenewTheToken()
	{
		string id = NewProfile();
		APIResponse ad = Send("/ad/", Args(id, "token", ""));
		Assert.True(ad.IsResponseSuccess());
		Assert.Equal(LocalPlayer.Instance().AdValue, SSTools.GetDictInt("funds", ad.Dict));
		string token = SSTools.GetDictString("token", ad.Dict);

		Assert.Equal("errToken", Send("/ad/", Args(id, "token", "stale")).Error);
		Assert.Equal("errNoFunds", Send("/pay/", Args(id, "token", token, "amount", 501)).Error);
		APIResponse pay = Send("/pay/", Args(id, "token", token, "amount", 200));
		Assert.Equal(300, SSTools.GetDictInt("funds", pay.Dict));
		APIResponse consume = Send("/ad/", Args(id, "token", SSTools.GetDictString("token", pay.Dict), "consume", true));
		Assert.Equal(300, SSTools.GetDictInt("funds", consume.Dict));
		Assert.True(LocalPlayer.Instance().Online);
	}

	[Fact]
	public void ItemsAndVehiclesCostTheCataloguePrice()
	{
		string id = NewProfile();
		Assert.Equal("errNoFunds", Send("/buyitem/", Args(id, "itemid", 1021)).Error);
		Send("/devadd/", Args(id, "vid", 1, "fires", 3, "funds", 25000));
		APIResponse item = Send("/buyitem/", Args(id, "itemid", 1021));
		Assert.Equal(1021, SSTools.GetDictInt("itemid", item.Dict));
		Assert.Equal(25000 - 600, SSTools.GetDictInt("funds", item.Dict));
		Assert.Equal("errNoItem", Send("/buyitem/", Args(id, "itemid", 424242)).Error);

		Assert.Equal("errNoItem", Send("/sellvehicle/", Args(id, "itemid", 2)).Error);
		APIResponse truck = Send("/buyvehicle/", Args(id, "itemid", 2));
		Assert.Equal(24400 - 20000, SSTools.GetDictInt("funds", truck.Dict));
		APIResponse sold = Send("/sellvehicle/", Args(id, "itemid", 2));
		Assert.Equal(4400 + 10000, SSTools.GetDictInt("funds", sold.Dict));
	}

	[Fact]
	public void FiresFuelOffersAndStatsFollowTheLedger()
	{
		string id = NewProfile();
		APIResponse fire = Send("/fire/", Args(id, "vid", 1, "time", 30, "nr", 401));
		Assert.Equal(1, SSTools.GetDictInt("fires", fire.Dict));
		Assert.Equal(1, SSTools.GetDictInt("total_fires", fire.Dict));
		Assert.Equal(250 * 4 + 100 * 4, SSTools.GetDictInt("funds", fire.Dict));
		Assert.Equal("errNoVehicle", Send("/fire/", Args(id, "vid", 2, "time", 30, "nr", 401)).Error);

		APIResponse fuel = Send("/buyfuel/", Args(id, "vehicleid", 1, "funds", true, "amount", 10000));
		Assert.Equal(10000, SSTools.GetDictInt("amount", fuel.Dict));
		Assert.Equal(1400 - 20, SSTools.GetDictInt("funds", fuel.Dict));
		Assert.Equal("errNoFunds", Send("/buyfuel/", Args(id, "vehicleid", 1, "funds", true, "amount", 1000000)).Error);

		Assert.Equal(3, SSTools.GetDictInt("type", Send("/offer/", Args(id, "type", 3)).Dict));
		Assert.Equal(1380 + 500, SSTools.GetDictInt("funds", Send("/offer/", Args(id, "type", 1)).Dict));

		var stats = new Dictionary<string, object> { { "vehicle", 1 }, { "distance", 1200 } };
		Assert.Equal(1, SSTools.GetDictInt("serial", Send("/stats/", Args(id, "serial", 0, "stats", stats)).Dict));
		Assert.Equal("errSerial", Send("/stats/", Args(id, "serial", 0, "stats", stats)).Error);
	}

	[Fact]
	public void StorePurchasesNeedTheirReceiptAndCanBeRefunded()
	{
		string id = NewProfile();
		Assert.Equal("errIAPReceipt", Send("/iap/", Args(id, "iapid", "com.jallerel.fes.5k", "receipt", "")).Error);
		APIResponse iap = Send("/iap/", Args(id, "iapid", "com.jallerel.fes.5k", "receipt", "{\"ProductId\":\"com.jallerel.fes.5k\"}"));
		Assert.Equal(5000, SSTools.GetDictInt("funds", iap.Dict));
		Assert.Single((IList)iap.Dict["vehicles"]);
		APIResponse refund = Send("/refundiap/", Args(id, "iapid", "com.jallerel.fes.5k"));
		Assert.Equal(0, SSTools.GetDictInt("funds", refund.Dict));
		Assert.Empty((IList)refund.Dict["iap"]);
	}

	[Fact]
	public void AServerThatCannotBeReachedGivesHttpError()
	{
		Host.Start();
		System.Uri url = new System.Uri(System.Environment.GetEnvironmentVariable("FES_SERVER_URL"));
		Host.Server.Stop();
		try
		{
			Assert.Equal("HTTP Error", Send("/ad/", Args("x", "token", "")).Error);
			Assert.False(LocalPlayer.Instance().Online);
		}
		finally
		{
			Host.Server.Start(url.Port);
		}
	}
}
