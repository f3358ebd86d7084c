/*
 * Exercises the fire loop in the world scene through Play, reading the game manager's private
 * active and cooling fire dictionaries by reflection so the pool can be checked alongside what the
 * HUD shows. Each test starts a fresh world with Play.ToWorld. FireAt356 parks the truck in cell
 * (2, 2) and opens the fight there, and the reward, empty-pool and leaving tests build on it.
 * Timers are forced by setting FireTime or ResetTime one second into the past and then running 35
 * frames so the game's own update acts on them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The fires: the loop that keeps four burning, the fight, the reward, and the GPS.</summary>
public class FireTests
{
	/// <summary>
	/// Looks up a non-public instance field of IWGameManager by name and reads it from the current
	/// Play.Game; a misspelt name makes GetField return null, so GetValue then throws instead of
	/// giving an empty dictionary.
	/// </summary>
	static Dictionary<int, FireObjectData> Field(string name)
	{
		return (Dictionary<int, FireObjectData>)typeof(IWGameManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Play.Game);
	}

	/// <summary>
	/// Re-read on every access, so after Play.ToWorld builds a new game manager these follow that
	/// manager's dictionaries.
	/// </summary>
	static Dictionary<int, FireObjectData> Active { get { return Field("_activefires"); } }
	static Dictionary<int, FireObjectData> Cooling { get { return Field("_exfires"); } }

	[Fact]
	public void FourFiresBurnThatGrowExpireOffScreenAndComeBackAfterCooling()
	{
		Play.ToWorld();
		Assert.Equal(4, Active.Count);
		// The sorted categories of the starting pool: one fire of category 1, two of category 2
		// and one of category 4.
		Assert.Equal(new[] { 1, 2, 2, 4 }, Active.Values.Select(f => f.Category).OrderBy(c => c).ToArray());
		// Fire 356 is the one FireAt356 drives to, so it has to be in the starting pool.
		Assert.Contains(356, Active.Keys);

		// Growth and expiry are checked on a fire whose cell is not visible, and 356 is excluded;
		// First throws if no such fire exists.
		FireObjectData far = Active.Values.First(f => f.Number != 356 && !IWManager.Instance.IsCellVisible(f.Key));
		// The level is reset to 0 and the timer is moved into the past, so the next update should
		// raise it by one level and schedule a new FireTime in the future.
		far.FireLod = 0;
		far.FireTime = SSTools.Seconds() - 1;
		Play.Frames(35);
		Assert.Equal(1, far.FireLod);
		Assert.True(far.FireTime > SSTools.Seconds());

		// At MaxLod an expired timer moves the fire from active to cooling, and the pool is
		// refilled to four from other fires.
		far.FireLod = far.MaxLod;
		far.FireTime = SSTools.Seconds() - 1;
		Play.Frames(35);
		Assert.True(Cooling.ContainsKey(far.Number));
		Assert.False(Active.ContainsKey(far.Number));
		Assert.Equal(4, Active.Count);

		// Once ResetTime has passed, the fire leaves the cooling dictionary and can be chosen
		// again.
		far.ResetTime = SSTools.Seconds() - 1;
		Play.Frames(35);
		Assert.False(Cooling.ContainsKey(far.Number));
		Assert.True(far.IsAvailable());
	}

	static IWFire FireAt356()
	{
		Play.Place(2, 2, 20, 20);
		Assert.NotNull(GameObject.Find("HUD/FireBtn"));
		Play.Do("press HUD/FireBtn");
		Play.Until(() => GameObject.Find("HUD/FireDialog") != null, "the fight starts");
		// One more frame passes before IWFire.current is read for the fight that the dialog shows.
		Play.Frames(1);
		return IWFire.current;
	}

	[Fact]
	public void AFirePutOutIsRewardedWithFundsWaterUsedTheNextFireAndABonusAd()
	{
		Play.ToWorld();
		IWFire fire = FireAt356();
		Assert.Equal(356, fire.Number);
		// While the fight is under way, fire 356 is taken out of the active pool.
		Assert.False(Active.ContainsKey(356));
		float water = Play.Vim.Water;
		Play.Do("hold HUD/FireDialog/Spray on");
		Play.Frames(30);
		// Precision 0 compares whole numbers: after 30 frames of spraying, the tank holds one
		// PumpLPS less.
		Assert.Equal(water - Play.Vim.PumpLPS, Play.Vim.Water, 0);
		// The server's URL is kept so it can be restarted on the same port; the finally block
		// restarts it even if the wait fails, so later tests still have a server.
		System.Uri url = new System.Uri(System.Environment.GetEnvironmentVariable("FES_SERVER_URL"));
		Host.Server.Stop();
		try
		{
			// With the server stopped, reporting the put-out fire fails and the message box offers
			// a retry.
			Play.Until(() => Play.Text("Messages/Box/Text") == "Please check your Internet connection!", "the report offers a retry", 2000);
		}
		finally
		{
			Host.Server.Start(url.Port);
		}
		// The server is back, so pressing Ok retries the report and the reward appears.
		Play.Do("press Messages/Box/Ok");
		Play.Until(() => GameObject.Find("HUD/Reward") != null, "the fire is put out and rewarded");
		Assert.True(fire.Extinguished);
		Assert.Equal(1, Play.Local.Fires);
		Assert.Equal(1, Play.Data.GetVehicle(1).Fires);
		Assert.Equal("金钱 +800", Play.Show("HUD/Reward/Funds"));
		Assert.Equal(Mathf.RoundToInt(fire.FOD.WaterUsed) + "升", Play.Show("HUD/Reward/Water"));
		Assert.EndsWith("千米", Play.Show("HUD/Reward/NextFire"));
		Assert.Equal(1, AchievementManager.Instance.GetIntProgress("cat2"));
		Assert.True(Cooling.ContainsKey(356));

		Play.Do("press HUD/Reward/Bonus");
		Play.Until(() => Play.Show("HUD/Reward/Bonus/Label") == "金钱 +500!", "the bonus ad pays", 300);
		Play.Do("press HUD/Reward/Ok");
		Play.Until(() => Play.Local.Funds == 1300, "the reward reaches the funds");
		Assert.True(AchievementManager.Instance.GetIntProgress("water") > 0);
		Assert.Equal(1300, Host.Server.GetLedger(Play.Local.ActiveProfile.ID).Funds);
	}

	[Fact]
	public void WhenNoFireIsFreeThePoolStaysEmptyAndTheLastRewardHasNoNextFire()
	{
		Play.ToWorld();
		FireAt356();
		// Each listed fire is dropped from the pool and held in cooling for 1000 seconds, so none
		// can refill it; putting out 356 then leaves the pool empty and the next-fire label blank.
		foreach (int nr in new[] { 101, 102, 103, 201, 202, 401, 402, 403 })
		{
			Active.Remove(nr);
			Play.Data.GetFireObjectDataNum(nr).ResetTime = SSTools.Seconds() + 1000;
		}
		Play.Do("hold HUD/FireDialog/Spray on");
		Play.Until(() => GameObject.Find("HUD/Reward") != null, "the last fire is rewarded", 2000);
		Assert.Empty(Active);
		Assert.Equal("", Play.Show("HUD/Reward/NextFire"));
		Play.Do("press HUD/Reward/Ok");
		// After a reward with no next fire, the truck can still be driven.
		Play.Do("hold Buttons/Accel on");
		Play.Frames(60);
		Assert.True(Play.Vim.GetComponent<Drivetrain>().velo > 1f, "the truck drives on");
	}

	[Fact]
	public void LeavingAFightBeforeTheFireIsOutGivesItBack()
	{
		Play.ToWorld();
		IWFire fire = FireAt356();
		// Leaving the fight returns 356 to the pool unextinguished and adds no fire to the
		// player's count.
		Play.Do("press HUD/FireDialog/Leave");
		Play.Frames(5);
		Assert.True(Active.ContainsKey(356));
		Assert.False(fire.Extinguished);
		Assert.Null(GameObject.Find("HUD/FireDialog"));
		Assert.Equal(0, Play.Local.Fires);
	}

	[Fact]
	public void TheGpsListsTheFiresAndRoutesToTheChosenOneAndTheDepot()
	{
		Play.ToWorld();
		Play.Place(1, 1, 0, 0);
		Play.Do("press HUD/GPS");
		Assert.Equal(4, Host.Find("HUD/GPSDialog/Fires").transform.childCount);
		string first = Play.Show("HUD/GPSDialog/Fires/Fire[0]/Label");
		Assert.EndsWith("千米", first);
		Play.Do("press HUD/GPSDialog/Fires/Fire[0]");
		Assert.Null(GameObject.Find("HUD/GPSDialog"));
		// The distance is the label's last space-separated word, which must equal the route
		// distance once that fire is chosen.
		Assert.Equal(first.Substring(first.LastIndexOf(' ') + 1), Play.Show("HUD/RouteDistance"));

		Play.Do("press HUD/GPS");
		Play.Do("press HUD/GPSDialog/Depot");
		// The depot button routes to destination type IWDestination3.
		Assert.Equal(IWDestinationType.IWDestination3, IWManager.Instance.RouteTarget.type);
		Assert.Equal("2千米", Play.Show("HUD/RouteDistance"));
	}
}
