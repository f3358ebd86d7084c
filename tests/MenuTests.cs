/*
 * Walks the menu scene's start, sheet navigation, options, level loading, quitting, ad offers and
 * bonus sheet through Play. Each test begins with Play.NewGame on a fresh save folder. Tests that
 * check persistence change settings, leave the sheet, then call Play.Restart on the same folder
 * before reading LocalPlayer. Where a sheet change fades, the tests use Play.Open or loop up to
 * 200 frames on Play.Visible.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The start and the menu's jobs, from the example's scenes.</summary>
public class MenuTests
{
	[Fact]
	public void FirstStartWelcomesThenALaterStartLoadsTheSaveAndItsAdsStillPay()
	{
		// A new save shows the welcome message box and owns vehicle 1 but not vehicle 2.
		Play.NewGame();
		Assert.Equal("欢迎进入消防世界.", Play.Show("Messages/Box/Text"));
		Assert.True(Play.Data.GetVehicle(1).Owned);
		Assert.False(Play.Data.GetVehicle(2).Owned);
		Play.Do("press Messages/Box/Ok");
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Assert.Equal("消防车", Play.Show("GarageMenu/Panel/LCD/Name"));
		Play.Do("press GarageMenu/Panel/AddFunds");
		Play.Do("press AddFundsDialog/Ads");
		Play.Notified("500 added!");
		Play.Open("GarageMenu/Panel/Vehicles", "Vehicles");
		Play.Open("Vehicles/Panel/Back", "GarageMenu");

		// A later start shows no welcome box; the saved 500 is kept, and a second ad brings the
		// funds to 1000.
		Play.Restart();
		Assert.Null(GameObject.Find("Messages/Box"));
		Assert.True(Play.Data.GetVehicle(1).Owned);
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Assert.Equal("金钱500", Play.Show("GarageMenu/Panel/Funds"));
		Play.Do("press GarageMenu/Panel/AddFunds");
		Play.Do("press AddFundsDialog/Ads");
		Play.Notified("500 added!");
		Assert.Equal(1000, Play.Local.Funds);
	}

	[Fact]
	public void SheetsGoBackThroughTheOverlayAndEscape()
	{
		Play.NewGame();
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Play.Open("GarageMenu/Panel/OpenShop", "Shop");
		Play.Open("Shop/Panel/Back", "GarageMenu");
		Play.Open("GarageMenu/Panel/Vehicles", "Vehicles");
		// Escape from the vehicles sheet returns to the garage menu.
		Play.Do("key Escape");
		for (int i = 0; i < 200 && !Play.Visible("GarageMenu"); i++) Play.Frames(1);
		Assert.True(Play.Visible("GarageMenu"));
		// Back and Next are pressed with no frames between them; the assertion message states that
		// a second press during the fade is refused, so Welcome ends up shown.
		Play.Do("press GarageMenu/Panel/Back");
		Play.Do("press GarageMenu/Panel/Next");
		for (int i = 0; i < 200 && !Play.Visible("Welcome"); i++) Play.Frames(1);
		Assert.True(Play.Visible("Welcome"), "a second press during the fade is refused");
	}

	[Fact]
	public void OptionsAreKeptOnLeaving()
	{
		Play.NewGame();
		Play.Open("Welcome/Panel/Back", "Options");
		Play.Do("slide Options/Panel/Music 0.25");
		Play.Do("toggle Options/Panel/Input1");
		Play.Do("toggle Options/Panel/Quality0");
		Play.Do("toggle Options/Panel/Gearbox1");
		Play.Do("toggle Options/Panel/NoTraffic");
		// The expected notification confirms that the Input1 toggle took effect before the sheet
		// is left.
		Play.Notified("倾斜");
		Play.Open("Options/Panel/Back", "Welcome");

		Play.Restart();
		// Low quality also turns shadows off, which IsShadows reports after the restart.
		Assert.Equal(0.25f, Play.Local.MusicVolume);
		Assert.Equal(InputMode.eTilt, Play.Local.InputMode);
		Assert.Equal(Quality.eLow, Play.Local.GameQuality);
		Assert.Equal(GearboxType.eManual, Play.Local.Gearbox);
		Assert.False(Play.Local.Traffic);
		Assert.False(Play.Local.IsShadows());
	}

	[Fact]
	public void BetaAddsFiresThroughTheServer()
	{
		// The beta flag shows the development button; the server's reply sets the funds to 5000
		// and reports zero fires added.
		Play.NewGame(beta: true);
		Play.Open("Welcome/Panel/Back", "Options");
		Play.Do("press Options/Panel/Development/AddFires");
		Play.Reply();
		Assert.Equal(5000, Play.Local.Funds);
		Play.Notified("+0 fires added!");
	}

	[Fact]
	public void AdvancedOptionsCycleAndAreSaved()
	{
		Play.NewGame();
		Play.Open("Welcome/Panel/Back", "Options");
		Play.Open("Options/Panel/Next", "AdvOptions");
		Play.Do("slide AdvOptions/Panel/Sensitivity 0.75");
		// A slider value of 0.75 is shown as 150.00% and saved as 1.5.
		Assert.Equal("150.00%", Play.Show("AdvOptions/Panel/SensitivityLabel"));
		// Each press moves a mode on by one: Shadows is pressed twice and saved as 2, while
		// DayNight, Rain and Mirrors are pressed once and saved as 1.
		Play.Do("press AdvOptions/Panel/DayNight");
		Play.Notified("总是白天");
		Play.Do("press AdvOptions/Panel/Rain");
		Play.Do("press AdvOptions/Panel/Shadows");
		Play.Do("press AdvOptions/Panel/Shadows");
		Play.Do("press AdvOptions/Panel/Mirrors");
		Play.Open("AdvOptions/Panel/Back", "Options");

		Play.Restart();
		Assert.Equal(1.5f, Play.Local.SSensitivity);
		Assert.Equal(1, Play.Local.DayNightType);
		Assert.Equal(1, Play.Local.RainMode);
		Assert.Equal(2, Play.Local.ShadowMode);
		Assert.Equal(1, Play.Local.MirrorMode);
	}

	[Fact]
	public void ControlsLeadThroughTheLevelLoaderToTheWorld()
	{
		Play.NewGame();
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Play.Open("GarageMenu/Panel/Next", "Controls");
		// Input2 selects the gamepad; Next names IW_World as the next level and brings up the
		// LevelLoader.
		Play.Do("toggle Controls/Panel/Input2");
		Assert.Equal("手柄", Play.Show("Controls/Panel/Steering"));
		Play.Do("press Controls/Panel/Next");
		Assert.Equal("IW_World", Globals.NextLevelName);
		for (int i = 0; i < 200 && GameObject.Find("LevelLoader") == null; i++) Play.Frames(1);
		Play.Frames(2);
		Assert.Equal(InputMode.eGamepad, Play.Local.InputMode);
		Assert.StartsWith("加载...", Play.Show("LevelLoader/Progress"));
	}

	[Fact]
	public void ExitQuitsTheProgram()
	{
		Play.NewGame();
		// Escape on the welcome sheet quits, which the host records in Host.Quit.
		Play.Do("key Escape");
		for (int i = 0; i < 200 && !Host.Quit; i++) Play.Frames(1);
		Assert.True(Host.Quit);
	}

	[Fact]
	public void WatchingAnAdAndTakingOffersPayAndWash()
	{
		Play.NewGame();
		// A dirt value below 1 lets the wash offer clean the truck; 1 is the clean value, as the
		// end of the test checks.
		Play.Data.GetVehicle(1).Dirt = 0.05f;
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Play.Do("press GarageMenu/Panel/AddFunds");
		Assert.Equal("观看视频 $500!", Play.Show("AddFundsDialog/Ads/Label"));
		Play.Do("press AddFundsDialog/Ads");
		Play.Notified("500 added!");
		Assert.Equal("金钱500", Play.Show("GarageMenu/Panel/Funds"));

		// An offer left alone expires, and a later one is shown.
		System.Func<bool> offered = () => GameObject.Find("Offers/OfferFunds") != null || GameObject.Find("Offers/OfferWash") != null;
		// An offer appears, expires when left alone and is followed by another; the test then
		// waits up to 20000 frames for the funds offer in particular.
		Play.Until(offered, "an offer", 2000);
		Play.Until(() => !offered(), "the offer expires", 2000);
		Play.Until(offered, "a later offer", 2400);
		Play.Until(() => GameObject.Find("Offers/OfferFunds") != null, "the funds offer", 20000);
		Play.Do("press Offers/OfferFunds");
		Play.Do("press Offer/Ok");
		// Taking the funds offer adds 500: 500 to 1000.
		for (int i = 0; i < 300 && Play.Local.Funds == 500; i++) Play.Frames(1);
		Assert.Equal(1000, Play.Local.Funds);
		Assert.Null(GameObject.Find("Offers/OfferFunds"));

		Play.Until(() => GameObject.Find("Offers/OfferWash") != null, "the wash offer", 20000);
		Play.Do("press Offers/OfferWash");
		Play.Do("press Offer/Ok");
		// The wash offer sets both the saved dirt and the preview truck's dirt to 1.
		Play.Until(() => Play.Data.GetVehicle(1).Dirt == 1f, "the wash offer cleans the truck");
		Assert.Equal(1f, GameObject.Find("Truck1(Clone)").GetComponent<VehicleInputManager>().Dirt);
	}

	[Fact]
	public void BonusGamesAreOfferedForInstall()
	{
		Play.NewGame();
		Play.Open("Welcome/Panel/Back", "Options");
		Play.Open("Options/Panel/Next", "AdvOptions");
		Play.Open("AdvOptions/Panel/Next", "Bonus");
		Assert.Equal("安装", Play.Show("Bonus/Panel/com.example.truckgame/Label"));
		// Play.Do fails on any reported error, so pressing the install button is checked through
		// that alone.
		Play.Do("press Bonus/Panel/com.example.truckgame");
	}
}
