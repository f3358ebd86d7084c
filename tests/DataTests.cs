/*
 * Checks the game's data layer through the Play helper: each test starts from Play.NewGame, sets
 * values on the local player, the game data or a vehicle, and then checks them. The save test
 * writes with LocalPlayer.Save, restarts through Play.Restart and reads each value back from fresh
 * objects. The catalogue test counts available items against funds and fires and runs a paint
 * through the local IAP lock and unlock. The LCD test reads the garage screen's figures before and
 * after an upgrade item is added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The save game, the catalogue rules and the LCD figures that rest on them.</summary>
public class DataTests
{
	[Fact]
	public void TheSaveRestoresThePlayerTheVehiclesTheFiresAndTheProfile()
	{
		Play.NewGame();
		LocalPlayer l = Play.Local;
		GameDataProperties d = Play.Data;
		l.Funds = 1234;
		l.Fires = 7;
		l.AddItem(2021);
		l.AddIap("com.jallerel.fes.5k");
		l.DayNightType = 2;
		VehicleProperties v = d.GetVehicle(2);
		v.Owned = true;
		v.Fires = 3;
		v.Mileage = 4500;
		v.CustomColor = new Color(0.5f, 0.25f, 1f);
		v.SetAccessory(AccessoryType.eBeacons, 2042);
		v.DisableUpgrade(v.GetUpgrade(2021));
		v.State = new Dictionary<string, object> { { "x", 12.5 } };
		l.VehicleID = 2;
		d.FodData = new Dictionary<string, object> { { "fires", new List<object> { new List<object> { 356, 0, 99, 2 } } } };
		AchievementManager.Instance.SetProgress("water", 500);
		l.ActiveProfile.AddStats().Distance = 800;
		string profile = l.ActiveProfile.ID;
		l.Save(d);
		// The PlayerPrefs "save" string must not contain the funds, yet they are back after the
		// restart, so they are restored from somewhere other than that string.
		Assert.DoesNotContain("funds", PlayerPrefs.GetString("save"));

		// Restart replaces the game's objects, so the player, data and vehicle are fetched again;
		// the old references would only check the values just set.
		Play.Restart();
		l = Play.Local;
		d = Play.Data;
		v = d.GetVehicle(2);
		Assert.Equal(1234, l.Funds);
		Assert.Equal(7, l.Fires);
		Assert.True(l.IsItem(2021));
		Assert.True(l.IsIap("com.jallerel.fes.5k"));
		Assert.False(l.IsAds());
		Assert.Equal(2, l.DayNightType);
		Assert.Equal(2, l.VehicleID);
		Assert.True(v.Owned);
		Assert.Equal(3, v.Fires);
		Assert.Equal(4500, v.Mileage);
		Assert.Equal(0.25f, v.CustomColor.g);
		Assert.Equal(2042, v.GetAccessory(AccessoryType.eBeacons));
		Assert.False(v.IsUpgradeEnabled(v.GetUpgrade(2021)));
		Assert.Equal(12.5f, SSTools.GetDictFloat("x", v.State));
		// After loading, the number's boxed type may not be int, so the nested entry is cast to
		// IList twice and then converted rather than unboxed.
		Assert.Equal(99, System.Convert.ToInt32(((IList)((IList)d.FodData["fires"])[0])[2]));
		Assert.Equal(500, AchievementManager.Instance.GetIntProgress("water"));
		Assert.Equal(profile, l.ActiveProfile.ID);
		Assert.Equal(800, l.ActiveProfile.GetNextStats().Distance);
	}

	[Fact]
	public void TheCatalogueCountsAndUnlocksByFiresFundsAndOwnership()
	{
		Play.NewGame();
		GameDataProperties d = Play.Data;
		LocalPlayer l = Play.Local;
		// Free and unlocked: the first vehicle, its default paint and wheels, and its five empty accessory slots.
		Assert.Equal(8, d.AvailableItemCount(0, 0));
		int some = d.AvailableItemCount(1000, 0);
		// With 1000 funds, ten more items become available beyond the eight free ones.
		Assert.Equal(8 + 10, some);
		d.GetVehicle(1).Fires = 5;
		// Fires on vehicle 1 unlock further items at the same funds.
		Assert.True(d.AvailableItemCount(1000, 0) > some);
		// Raising the second argument from 0 to 10 changes nothing at 1000 funds but adds exactly
		// one item at 20000.
		Assert.Equal(d.AvailableItemCount(1000, 0), d.AvailableItemCount(1000, 10));
		Assert.Equal(d.AvailableItemCount(20000, 0) + 1, d.AvailableItemCount(20000, 10));

		VehicleProperties v = d.GetVehicle(1);
		PaintProperties gold = v.GetPaint(1002);
		// Giving the gold paint an IAP id lets UnlockLocalIap and LockLocalIap find it by that id.
		gold.IAPId = "com.jallerel.fes.gold";
		d.UnlockLocalIap("com.jallerel.fes.gold", l);
		Assert.True(gold.Owned);
		v.ActivePaint = 1002;
		d.LockLocalIap("com.jallerel.fes.gold", l);
		Assert.False(gold.Owned);
		// The locked paint is still active, so UpdateActiveItems reports a change and falls back
		// to paint 0.
		Assert.True(d.UpdateActiveItems());
		Assert.Equal(0, v.ActivePaint);
	}

	[Fact]
	public void TheGarageLcdShowsPowerFromTheTorqueCurveWithEnabledUpgrades()
	{
		Play.NewGame();
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Assert.Equal("298耐久度", Play.Show("GarageMenu/Panel/LCD/Power"));
		Assert.Equal("1000扭矩", Play.Show("GarageMenu/Panel/LCD/Torque"));
		// Item 1022, the turbo of the driving tests, takes effect only after the LCD is rebuilt:
		// leaving for the Vehicles menu and back, then ResetProperties, moves the power figure
		// from 298 to 343.
		Play.Local.AddItem(1022);
		Play.Open("GarageMenu/Panel/Vehicles", "Vehicles");
		Play.Open("Vehicles/Panel/Back", "GarageMenu");
		Play.Sheet<GarageSheet>().ResetProperties();
		Assert.Equal("343耐久度", Play.Show("GarageMenu/Panel/LCD/Power"));
	}
}
