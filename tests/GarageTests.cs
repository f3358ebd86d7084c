/*
 * Drives each garage sheet of the menu scene (vehicles, paints, pumps, powertrain upgrades,
 * accessories, depot mods and wheels) through preview, buy and fit. Garage gives the server ledger
 * and the local funds the same value, sets the fire count on both the player and vehicle 1, and
 * opens the garage menu. Every purchase is a button press followed by Play.Reply, which waits for
 * the server's answer. Several tests lower only the ledger to check that the server refuses a
 * short payment even when local funds are high, and Play.Restart checks what the save keeps.
 */
using UnityEngine;
using Xunit;

/// <summary>The garage's sheets: buying, selling, the locked rules and the parts fitted to the vehicle.</summary>
public class GarageTests
{
	/// <summary>
	/// Funds go to the server ledger and to the local player alike, so both sides start out
	/// agreeing; fires default to 0, which keeps fire-locked items locked.
	/// </summary>
	static void Garage(int funds, int fires = 0)
	{
		Play.NewGame();
		Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Funds = funds;
		Play.Local.Funds = funds;
		Play.Local.Fires = fires;
		Play.Data.GetVehicle(1).Fires = fires;
		Play.Open("Welcome/Panel/Next", "GarageMenu");
	}

	/// <summary>
	/// Looked up again on every access; when the preview truck is absent, Find returns null and
	/// GetComponent throws.
	/// </summary>
	static VehicleInputManager Truck { get { return GameObject.Find("Truck1(Clone)").GetComponent<VehicleInputManager>(); } }

	[Fact]
	public void TheSecondVehicleIsLockedUntilFiresThenBoughtAndEachVehicleChosenInTurn()
	{
		// 3500 covers the second vehicle's price of 3000 shown in the lock reason and leaves the
		// 500 checked after the purchase.
		Garage(3500);
		Play.Open("GarageMenu/Panel/Vehicles", "Vehicles");
		Play.Frames(2);
		// Vehicle 1 is owned from the start of a new game, so its button shows the owned label.
		Assert.Equal("拥有", Play.Show("Vehicles/Panel/BuySell/Label"));
		Play.Do("press Vehicles/Panel/Grid/Item[1]");
		Assert.NotNull(GameObject.Find("Truck2(Clone)"));
		Assert.Equal("2 火灾, 金钱3000", Play.Show("Vehicles/Panel/Locked/Reason"));
		Assert.Equal("disabled", Play.Show("Vehicles/Panel/BuySell"));

		// With fires raised to 2, selecting item 0 and then item 1 again shows the second vehicle
		// under the new count, which unlocks its purchase.
		Play.Local.Fires = 2;
		Play.Do("press Vehicles/Panel/Grid/Item[0]");
		Play.Do("press Vehicles/Panel/Grid/Item[1]");
		Play.Do("press Vehicles/Panel/BuySell");
		Play.Reply();
		Assert.True(Play.Data.GetVehicle(2).Owned);
		Assert.Equal(2, Play.Local.VehicleID);
		// 3500 - 3000 = 500, and the bought vehicle becomes the active one.
		Assert.Equal(500, Play.Local.Funds);
		Assert.True(new Achievement_DoubleForce().Unlocked);
		// Selecting an owned vehicle switches the active vehicle id at once, with no server round
		// trip.
		Play.Do("press Vehicles/Panel/Grid/Item[0]");
		Assert.Equal(1, Play.Local.VehicleID);
		Play.Do("press Vehicles/Panel/Grid/Item[1]");
		Assert.Equal(2, Play.Local.VehicleID);
		Play.Open("Vehicles/Panel/Back", "GarageMenu");
		Assert.Equal("重型消防车", Play.Show("GarageMenu/Panel/LCD/Name"));
	}

	[Fact]
	public void PaintsPreviewBuyAndTheCustomColourIsBoughtAgainWhenChanged()
	{
		Garage(2000);
		Play.Do("press GarageMenu/Panel/Paints");
		// The sheet is waited for by a loop of up to 200 frames on Play.Visible, then given two
		// more frames before its grid is pressed.
		for (int i = 0; i < 200 && !Play.Visible("Paints"); i++) Play.Frames(1);
		Play.Frames(2);
		Play.Do("press Paints/Panel/Grid/Item[2]");
		Assert.Equal("红色", Play.Show("Paints/Panel/Grid/Item[2]/Label"));
		// Selecting a paint previews its colour on the truck's body material before anything is
		// bought.
		Assert.Equal(new Color(0.8f, 0.1f, 0.1f), Truck.BodyMaterial.color);
		Play.Do("press Paints/Panel/BuySell");
		Play.Reply();
		// 2000 - 300 = 1700, and paint 1001 becomes active.
		Assert.Equal(1700, Play.Local.Funds);
		Assert.Equal(1001, Play.Data.GetVehicle(1).ActivePaint);

		Play.Do("press Paints/Panel/Grid/Item[0]");
		Play.Do("press Paints/Panel/BuySell");
		Play.Reply();
		// The custom paint costs 500: 1700 - 500 = 1200.
		Assert.Equal(1200, Play.Local.Funds);
		Assert.True(new Achievement_MyColor().Unlocked);
		// Changing the custom colour enables the buy button again, so the new colour must be paid
		// for.
		Play.Do("slide Paints/Panel/CustomPaint/Green 0.5");
		Assert.Equal("enabled", Play.Show("Paints/Panel/BuySell"));
		// Only the ledger is emptied while local funds stay at 1200, so the refusal comes from the
		// server's reply and the button stays enabled.
		Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Funds = 0;
		Play.Do("press Paints/Panel/BuySell");
		Play.Notified("资金不足!");
		Assert.Equal("enabled", Play.Show("Paints/Panel/BuySell"));
		// With the ledger restored, the new colour costs another 500: 1200 - 500 = 700.
		Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Funds = 1200;
		Play.Do("press Paints/Panel/BuySell");
		Play.Reply();
		Assert.Equal(700, Play.Local.Funds);
		Assert.Equal(0.5f, Play.Data.GetVehicle(1).CustomColor.g);

		Play.Do("press Paints/Panel/Grid/Item[3]");
		// Item 3 is locked by a fire count and a price.
		Assert.Equal("5 火灾, 金钱2000", Play.Show("Paints/Panel/Locked/Reason"));
		Play.Open("Paints/Panel/Back", "GarageMenu");
		Play.Restart();
		// The restart reloads active paint 100 from the save.
		Assert.Equal(100, Play.Data.GetVehicle(1).ActivePaint);
	}

	[Fact]
	public void PumpsNeedTheOneBeforeAndCountForTheirAchievements()
	{
		Garage(1000, 2);
		// The sheet is opened and left once with local funds at zero, then opened again with 1000,
		// which must show the buy button enabled.
		Play.Local.Funds = 0;
		Play.Open("GarageMenu/Panel/Pumps", "Pumps");
		Play.Open("Pumps/Panel/Back", "GarageMenu");
		Play.Local.Funds = 1000;
		Play.Open("GarageMenu/Panel/Pumps", "Pumps");
		Assert.Equal("enabled", Play.Show("Pumps/Panel/BuySell"));
		Assert.Equal("水管", Play.Show("Pumps/Panel/LCD/Property1"));
		Play.Do("press Pumps/Panel/BuySell");
		Play.Reply();
		// The bought pump is owned and active and gives a pump power of 25.
		Assert.True(Play.Local.IsItem(1031));
		Assert.Equal(1031, Play.Data.GetVehicle(1).ActivePump);
		Assert.Equal(25f, Play.Data.GetVehicle(1).GetPumpPower());
		Assert.True(new Achievement_NewHoses().Unlocked);
		// Only local funds are raised; the ledger is left where the first purchase put it, and the
		// server refuses the second pump.
		Play.Local.Funds = 5000;
		Play.Do("toggle Pumps/Panel/Pump1");
		// Pump1 names the first pump as its requirement.
		Assert.Equal("需要'水管'", Play.Show("Pumps/Panel/LCD/Property3"));
		Play.Do("press Pumps/Panel/BuySell");
		Play.Reply();
		Play.Notified("资金不足!");
		Assert.Equal("enabled", Play.Show("Pumps/Panel/BuySell"));
	}

	[Fact]
	public void UpgradesAreBoughtThenEnabledAndDisabled()
	{
		Garage(1000);
		Play.Local.Funds = 0;
		Play.Open("GarageMenu/Panel/Powertrain", "Upgrades");
		Play.Open("Upgrades/Panel/Back", "GarageMenu");
		Play.Local.Funds = 1000;
		Play.Open("GarageMenu/Panel/Powertrain", "Upgrades");
		Assert.Equal("+15 HP @2500RPM, -10% 燃料消耗", Play.Show("Upgrades/Panel/LCD/Property2"));
		Play.Do("press Upgrades/Panel/BuySell");
		Play.Reply();
		VehicleProperties v = Play.Data.GetVehicle(1);
		// A bought upgrade is enabled at once; after that, the same button toggles it off and on
		// without Play.Reply.
		Assert.True(v.IsUpgradeEnabled(v.GetUpgrade(1021)));
		Assert.Equal("禁用", Play.Show("Upgrades/Panel/BuySell/Label"));
		Play.Do("press Upgrades/Panel/BuySell");
		Assert.False(v.IsUpgradeEnabled(v.GetUpgrade(1021)));
		Assert.Equal("启用", Play.Show("Upgrades/Panel/BuySell/Label"));
		// Choosing other upgrades changes the description line.
		Play.Do("toggle Upgrades/Panel/Upgrade3");
		Assert.Equal("6 齿轮, 3.9 高速档, 0.4 换挡时间", Play.Show("Upgrades/Panel/LCD/Property2"));
		Play.Do("toggle Upgrades/Panel/Upgrade4");
		Assert.Equal("+50升", Play.Show("Upgrades/Panel/LCD/Property2"));
	}

	[Fact]
	public void AccessoriesArePreviewedAndBought()
	{
		Garage(1000);
		Play.Open("GarageMenu/Panel/Accessories", "Accessories");
		Play.Open("Accessories/Panel/Beacons", "Accessory");
		Play.Frames(2);
		Play.Do("press Accessory/Panel/Grid/Item[1]");
		// The preview adds the beacon object under the truck before it is bought.
		Assert.NotNull(GameObject.Find("Truck1(Clone)/Accessories/警灯"));
		Play.Do("press Accessory/Panel/BuySell");
		Play.Reply();
		// 1000 - 500 = 500, and the beacons slot holds item 1042.
		Assert.Equal(500, Play.Local.Funds);
		Assert.Equal(1042, Play.Data.GetVehicle(1).GetAccessory(AccessoryType.eBeacons));
		Assert.True(new Achievement_FreshLights().Unlocked);
	}

	[Fact]
	public void DepotModsShowInTheDepotOnceBoughtAndWhenTheMenuLoadsAgain()
	{
		Garage(1500);
		// The mod is absent from the depot until it is bought.
		Assert.Null(GameObject.Find("Garage/Depot/Mod9001"));
		Play.Local.Funds = 0;
		Play.Open("GarageMenu/Panel/Upgrades", "DepotMods");
		Play.Open("DepotMods/Panel/Back", "GarageMenu");
		Play.Local.Funds = 1500;
		Play.Open("GarageMenu/Panel/Upgrades", "DepotMods");
		Assert.Equal("+10% 燃烧速度", Play.Show("DepotMods/Panel/LCD/Property2"));
		Play.Do("press DepotMods/Panel/BuySell");
		// Mod1 is selected while the purchase is still pending; the reply still fits Mod9001, the
		// item that was bought.
		Play.Do("toggle DepotMods/Panel/Mod1");
		Assert.Equal("需要: 炉子", Play.Show("DepotMods/Panel/LCD/Property3"));
		Play.Reply();
		Assert.NotNull(GameObject.Find("Garage/Depot/Mod9001"));
		// The restart rebuilds the depot from the save, and the mod is still present.
		Play.Restart();
		Assert.NotNull(GameObject.Find("Garage/Depot/Mod9001"));
	}

	[Fact]
	public void WheelsAreShownBoughtOnceFundsAllowAndStayFitted()
	{
		Garage(1000, 2);
		Play.Local.Funds = 5000;
		// Local funds of 5000 are backed by only 500 in the ledger, so the 800 wheel is refused by
		// the server and wheel 0 stays fitted.
		Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Funds = 500;
		Play.Open("GarageMenu/Panel/Wheels", "Wheels");
		Assert.Equal("已拥有", Play.Show("Wheels/Panel/BuySell/Label"));
		// Choosing Wheel1 swaps the preview truck's wheel objects.
		Play.Do("toggle Wheels/Panel/Wheel1");
		Assert.NotNull(GameObject.Find("Truck1(Clone)/Wheels/越野轮"));
		Assert.Null(GameObject.Find("Truck1(Clone)/Wheels/标准轮"));
		Assert.Equal("金钱800", Play.Show("Wheels/Panel/Price"));
		Play.Do("press Wheels/Panel/BuySell");
		Play.Reply();
		Play.Notified("资金不足!");
		Assert.Equal(0, Play.Data.GetVehicle(1).ActiveWheel);

		// The ledger now holds 1000; Wheel0 then Wheel1 reselects the wheel before the purchase.
		Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Funds = 1000;
		Play.Do("toggle Wheels/Panel/Wheel0");
		Play.Do("toggle Wheels/Panel/Wheel1");
		Play.Do("press Wheels/Panel/BuySell");
		Play.Reply();
		// Local funds take the server's result: 1000 - 800 = 200, replacing the local 5000.
		Assert.Equal(200, Play.Local.Funds);
		Assert.Equal(1011, Play.Data.GetVehicle(1).ActiveWheel);
		Play.Open("Wheels/Panel/Back", "GarageMenu");
		Play.Restart();
		// After a restart, the garage is opened so the preview truck shows the saved wheel.
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Assert.NotNull(GameObject.Find("Truck1(Clone)/Wheels/越野轮"));
	}
}
