/*
 * Drives the truck to each stop in the world with Play.Place and works its HUD dialog: fuel, the
 * toll gate and ferry, the car wash, out-of-fuel help, the hydrant, quitting and the depot, and
 * server failures. Funds keeps the server ledger and the local funds equal, because purchases are
 * settled by the server's reply. Several checks wait with Play.Until for funds or fuel to change,
 * because the local values follow the reply only after some frames.
 */
using UnityEngine;
using Xunit;

/// <summary>The world's stops: fuel, tolls and the ferry, the car wash, help, the hydrant, the depot and quitting.</summary>
public class StopsTests
{
	static void Funds(int funds)
	{
		Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Funds = funds;
		Play.Local.Funds = funds;
	}

	[Fact]
	public void FuelIsBoughtWithFundsOrAnAdOnceStopped()
	{
		Play.ToWorld();
		Funds(1000);
		// With 50 litres in the tank, a slider value of 0.5 offers 25 litres: 50 + 25 = 75 in the
		// tank, paid with 50 (1000 to 950).
		Play.Vim.GetComponent<Drivetrain>().fuelTanks[0].currentFuel = 50f;
		Play.Place(2, 1, 20, 20);
		Assert.NotNull(GameObject.Find("HUD/FuelBtn"));
		// A moving truck is refused with a notification; the dialog opens only once velo is 0.
		Play.Vim.GetComponent<Drivetrain>().velo = 5f;
		Play.Do("press HUD/FuelBtn");
		Play.Notified("你必须停下来!");
		Play.Vim.GetComponent<Drivetrain>().velo = 0f;
		Play.Do("press HUD/FuelBtn");
		Play.Until(() => GameObject.Find("HUD/BuyFuel") != null, "the fuel dialog opens");
		Play.Do("slide HUD/BuyFuel/Tank 0.5");
		Assert.Equal("25", Play.Show("HUD/BuyFuel/Liters"));
		Play.Do("press HUD/BuyFuel/BuyMoney");
		Play.Reply();
		Assert.Equal(75f, Play.Vim.GetFuelLevel(), 1);
		Play.Until(() => Play.Local.Funds == 1000 - 50, "the fuel is paid");

		Play.Do("press HUD/FuelBtn");
		Play.Until(() => GameObject.Find("HUD/BuyFuel") != null, "the fuel dialog opens again");
		// After two presses on the ad button, the fuel rises above 76 while the funds stay at 950.
		Play.Do("press HUD/BuyFuel/Ads");
		Play.Do("press HUD/BuyFuel/Ads");
		Play.Until(() => Play.Vim.GetFuelLevel() > 76f, "the ad pays the fuel", 300);
		Assert.Equal(950, Play.Local.Funds);
	}

	[Fact]
	public void TollGatesOpenWhenPaidOrForAnAdAndTheFerryGivesATicket()
	{
		Play.ToWorld();
		Funds(3000);
		// The toll gate in cell (3, 2) costs 1000: 3000 to 2000. Its barrier is removed, and its
		// button is gone.
		Play.Place(3, 2, 0, -30);
		Assert.NotNull(GameObject.Find("HUD/TollBtn"));
		Play.Do("press HUD/TollBtn");
		Play.Until(() => GameObject.Find("HUD/Toll") != null, "the toll dialog opens");
		Assert.Equal("支付 金钱1000", Play.Show("HUD/Toll/Pay/Label"));
		Play.Do("press HUD/Toll/Pay");
		Play.Until(() => GameObject.Find("Cell 3_2/toll(Clone)/Barrier") == null, "the gate opens");
		Play.Until(() => Play.Local.Funds == 2000, "the toll is paid");
		Assert.Null(GameObject.Find("HUD/TollBtn"));

		// The ferry in cell (3, 0) is paid by an ad: it sets the vehicle's ticket and removes the
		// ramp, leaving the funds at 2000.
		Play.Place(3, 0, -20, -20);
		Play.Do("press HUD/TollBtn");
		Play.Until(() => GameObject.Find("HUD/Toll") != null, "the ferry dialog opens");
		Assert.Equal("要继续乘渡船，你得付船票费!", Play.Show("HUD/Toll/Description"));
		Play.Do("press HUD/Toll/Ad");
		Play.Until(() => Play.Data.GetVehicle(1).Ticket, "the ad pays the ferry", 300);
		Assert.Null(GameObject.Find("Cell 3_0/ferry(Clone)/Ramp"));
		Assert.Equal(2000, Play.Local.Funds);
	}

	[Fact]
	public void TheCarWashCleansTheTruckAndAShortPaymentIsRefused()
	{
		Play.ToWorld();
		Funds(300);
		// 300 is refused and the dirt stays at 0.2; after funds are raised to 600, the truck
		// leaves the stop and returns so the button is offered again.
		Play.Vim.Dirt = 0.2f;
		Play.Place(0, 1, 20, 0);
		Play.Do("press HUD/CarwashBtn");
		Play.Until(() => GameObject.Find("HUD/Carwash") != null, "the car wash dialog opens");
		Play.Do("press HUD/Carwash/Pay");
		Play.Notified("没有足够的钱!");
		Assert.Equal(0.2f, Play.Vim.Dirt);
		Funds(600);
		Play.Place(0, 1, -40, 0);
		Play.Place(0, 1, 20, 0);
		Play.Do("press HUD/CarwashBtn");
		Play.Until(() => GameObject.Find("HUD/Carwash") != null, "the car wash dialog opens again");
		Play.Do("press HUD/Carwash/Pay");
		Play.Notified("你的车很干净!");
		Assert.Equal(1f, Play.Vim.Dirt);
		Assert.Equal(1f, Play.Data.GetVehicle(1).Dirt);
		// The wash costs 500: 600 - 500 = 100, and the dirt is 1 on both the truck and the saved
		// vehicle.
		Assert.Equal(100, Play.Local.Funds);
	}

	[Fact]
	public void OutOfFuelHelpAddsTwentyLitres()
	{
		Play.ToWorld();
		Funds(600);
		// An empty tank opens the out-of-fuel box, and its Ok leads to the help dialog, where 500
		// buys 20 litres: 600 to 100.
		Play.Vim.GetComponent<Drivetrain>().fuelTanks[0].currentFuel = 0f;
		Play.Until(() => Play.Text("Messages/Box/Text") == "你没有燃料了!", "the truck is out of fuel");
		Play.Do("press Messages/Box/Ok");
		Play.Until(() => GameObject.Find("HUD/Help") != null, "the help dialog opens");
		Assert.Equal("支付 金钱500", Play.Show("HUD/Help/Pay/Label"));
		Play.Do("press HUD/Help/Pay");
		Play.Until(() => Play.Vim.GetFuelLevel() == 20f, "help brings fuel");
		Play.Until(() => Play.Local.Funds == 100, "help is paid");
	}

	[Fact]
	public void TheHydrantFillsTheWaterKeepingTheSuppressant()
	{
		Play.ToWorld();
		// 0.3 × 1000 = 300 of suppressant; filling to capacity keeps that amount, so the product
		// stays 300 while the water label shows 3000.
		Play.Vim.Water = 1000f;
		Play.Vim.Suppressant = 0.3f;
		Play.Place(1, 0, -20, 10);
		Play.Do("press HUD/HydrantBtn");
		Play.Until(() => Play.Vim.Water == Play.Vim.WaterCapacity, "the tank is filled");
		Assert.Equal(300f, Play.Vim.Suppressant * Play.Vim.Water, 1);
		Assert.Equal("3000", GameMenuHelper.Instance.WaterAmount.text);
	}

	[Fact]
	public void QuitNoResumesQuitGameSavesAndEndsAndTheDepotReturnsToTheMenu()
	{
		Play.ToWorld();
		// Escape pauses the game with timeScale 0, and No restores it to 1.
		Play.Do("key Escape");
		Assert.Equal(0f, Time.timeScale);
		Play.Do("press HUD/QuitConfirm/No");
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(GameObject.Find("HUD/QuitConfirm"));

		Play.Do("hold Buttons/Accel on");
		Play.Frames(60);
		Play.Do("hold Buttons/Accel off");
		// An application pause also opens the quit confirmation.
		Runtime.Broadcast("OnApplicationPause", true);
		Assert.NotNull(GameObject.Find("HUD/QuitConfirm"));
		Play.Do("press HUD/QuitConfirm/No");
		Play.Do("hold Buttons/Accel on");
		Play.Frames(60);
		Play.Do("key Escape");
		// The fuel before QuitGame must be the fuel that is saved, and the vehicle's saved state
		// must contain "x" after the restart.
		float fuel = Play.Vim.GetFuelLevel();
		Play.Do("press HUD/QuitConfirm/QuitGame");
		Play.Until(() => Host.Quit, "quitting from the world ends the program");
		Play.Restart();
		Assert.True(Play.Data.GetVehicle(1).State.Contains("x"));
		Assert.Equal(fuel, Play.Data.GetVehicle(1).Fuel);

		Play.Drive();
		// The truck reaches the depot by way of cell (3, 3), then cell (0, 0). The depot returns
		// to the menu with the vehicle in the depot, distance progress at 1 and the drive's stats
		// sent under serial 1.
		Play.Place(3, 3, 0, 0);
		Play.Place(0, 0, -20, -20);
		Play.Do("press HUD/DepotBtn");
		Play.Until(() => MenuGameManager.Instance != null, "back in the menu", 1000);
		Assert.True(Play.Data.GetVehicle(1).InDepot);
		Assert.Equal(1, AchievementManager.Instance.GetIntProgress("distance"));
		Play.Until(() => Play.Local.ActiveProfile.GetNextStats() == null, "the drive's stats are sent", 300);
		Assert.Equal(1, Play.Local.ActiveProfile.StatSerial);
	}

	[Fact]
	public void AStaleTokenEndsTheSessionAndAnUnreachableServerOffersARetry()
	{
		Play.ToWorld();
		Funds(3000);
		// A local token that differs from the server's makes the toll payment end the session.
		Play.Local.Token = "stale";
		Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Token = "fresh";
		Play.Place(3, 2, 0, -30);
		Play.Do("press HUD/TollBtn");
		Play.Until(() => GameObject.Find("HUD/Toll") != null, "the toll dialog opens");
		Play.Do("press HUD/Toll/Pay");
		Play.Until(() => GameObject.Find("Messages/Box") != null, "the session ends");
		Assert.Equal("Your session has expired!\nLet's restart the game.", Play.Show("Messages/Box/Text"));
		Play.Do("press Messages/Box/Close");

		// With the server stopped, a direct BuyFuel call fails and offers a retry; the finally
		// block restarts the server on the same port.
		Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Token = "";
		System.Uri url = new System.Uri(System.Environment.GetEnvironmentVariable("FES_SERVER_URL"));
		Host.Server.Stop();
		try
		{
			Play.Game.BuyFuel(true, 1000);
			Play.Until(() => Play.Text("Messages/Box/Text") == "Please check your Internet connection!", "a retry is offered");
			Assert.Equal("Retry", Play.Show("Messages/Box/Ok/Label"));
		}
		finally
		{
			Host.Server.Start(url.Port);
		}
		float fuel = Play.Vim.GetFuelLevel();
		Play.Do("press Messages/Box/Ok");
		// The retry is accepted either when fuel rises or when the tank is already at capacity.
		Play.Until(() => Play.Vim.GetFuelLevel() > fuel || Play.Vim.GetFuelLevel() == Play.Vim.GetComponent<Drivetrain>().fuelTanks[0].tankCapacity, "the retry buys the fuel");
	}
}
