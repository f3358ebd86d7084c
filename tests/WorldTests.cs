/*
 * Drives the game through Play helpers to check world loading and the spawn, cell streaming, route
 * finding and GPS arrows, minimap image caching, night and rain, and the automatic quality drop.
 * Truck moves use a place command followed by 20 frames, so the world can update before the
 * asserts run.
 */
using UnityEngine;
using Xunit;

/// <summary>The world: loading, the spawn, cells, routes, the minimap, the climate and performance.</summary>
public class WorldTests
{
	[Fact]
	public void TheFirstDriveLoadsTheWorldSpawnsAtTheDepotAndNavigatesToFire356()
	{
		// Stays null unless the overlay shows the loading text at some point during the wait
		// below.
		string loading = null;
		Play.NewGame();
		Play.Open("Welcome/Panel/Next", "GarageMenu");
		Play.Open("GarageMenu/Panel/Next", "Controls");
		Play.Do("press Controls/Panel/Next");
		// Steps up to 3000 frames, one at a time, until the game and its VIM exist. The overlay
		// text is sampled on each frame because it is gone by the time loading ends.
		for (int i = 0; i < 3000 && (Play.Game == null || Play.Game.VIM == null); i++)
		{
			Play.Frames(1);
			if (OverlayManager.Instance != null && OverlayManager.Instance.Text.text.StartsWith("准备...")) loading = OverlayManager.Instance.Text.text;
		}
		Assert.StartsWith("准备...", loading);
		Play.Until(() => !OverlayManager.Instance.IsPlaying() && !GameObject.Find("Overlay/Black"), "the screen fades in");
		Assert.Equal("0_0", IWPlayer.Instance.Cell.GetKey());
		Assert.IsType<IWFireDepotCell>(IWPlayer.Instance.Cell);
		// Reads the private _activefod field by reflection. Any value that is not FireObjectData
		// yields 0, which fails the check against 356.
		Assert.Equal(356, Play.Game.GetType().GetField("_activefod", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Play.Game) is FireObjectData f ? f.Number : 0);
		Assert.NotNull(GameObject.Find("Cell 0_0/ExitArrow"));
		Assert.Equal(Vector3.zero, IWPlayer.Instance.Cell.Transf.position);
	}

	static GameObject Truck { get { return Play.Vim.gameObject; } }

	static void MoveTo(float x, float z)
	{
		// Builds a command such as "place <truck> 950 1 -2", with y fixed at 1.
		Play.Do("place " + Truck.name + " " + x + " 1 " + z);
		Play.Frames(20);
	}

	[Fact]
	public void MovingIntoAnotherCellUpdatesThePlayerAndStreamsTheCells()
	{
		Play.ToWorld(beta: true);
		Assert.False(IWManager.Instance.IsCellVisible("2_0"));
		// Lands the truck 50 units short of IWCell.Size along x, which must count as cell 1_0.
		MoveTo(IWCell.Size - 50, -2);
		Assert.Equal("1_0", IWPlayer.Instance.Cell.GetKey());
		Assert.Equal("1_0", Play.Show("HUD/Debug"));
		// The saved spawn cell carries the entry side along with the cell key.
		Assert.Equal("1_0 IWWest", Play.Data.GetVehicle(1).SpawnCell);
		Assert.True(IWManager.Instance.IsCellVisible("2_0"));
		// Cell 0_1 is loaded while the truck is in 1_0 and unloaded once it reaches 2_0.
		Assert.NotNull(GameObject.Find("World/Cell 0_1"));
		MoveTo(2 * IWCell.Size - 50, -2);
		Assert.Equal("2_0", IWPlayer.Instance.Cell.GetKey());
		Assert.Null(GameObject.Find("World/Cell 0_1"));
	}

	[Fact]
	public void RoutesFollowTheRoadsAndTheAccessSides()
	{
		Play.ToWorld();
		IWManager iw = IWManager.Instance;
		TrafficWaypoint here = IWPlayer.Instance.Waypoint;
		// From the start waypoint, a route to cell 2_2 that accepts any side has five path
		// entries. Cell 0_3 entered from the north has no route and returns null.
		Assert.Equal(5, iw.FindRouteToCell(2, 2, IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWEast | IWDirection.IWWest, here, IWDestinationType.IWDestination1, false).path.Count);
		Assert.Null(iw.FindRouteToCell(0, 3, IWDirection.IWNorth, here, IWDestinationType.IWDestination1, false));
		foreach (int nr in new[] { 101, 102, 103, 201, 202, 356, 401, 402, 403 })
		{
			FireObjectData f = Play.Data.GetFireObjectDataNum(nr);
			Assert.NotNull(iw.FindRouteToCell(f.X, f.Y, f.AccessFrom, here, IWDestinationType.IWDestination1, false));
		}
		// Passing true makes this route the active RouteTarget, whose fifth entry enters from the
		// east.
		IWManager.IWRouteData east = iw.FindRouteToCell(0, 2, IWDirection.IWEast, here, IWDestinationType.IWDestination1, true);
		Assert.Equal(5, east.path.Count);
		Assert.Equal(IWDirection.IWEast, east.path[4].entry);
		Assert.Same(east, iw.RouteTarget);

		MoveTo(IWCell.Size - 2, 50);
		// As the truck advances, pathidx points at the current entry, whose exit here is north.
		Assert.Equal(IWDirection.IWNorth, iw.RouteTarget.path[iw.RouteTarget.pathidx].exit);
		MoveTo(IWCell.Size - 2, IWCell.Size - 50);
		Assert.NotNull(GameObject.Find("Cell 1_1/Arrow"));
		MoveTo(IWCell.Size + 2, 2 * IWCell.Size - 50);
		Assert.NotNull(GameObject.Find("Cell 1_2/Left"));
		MoveTo(52, 2 * IWCell.Size + 2);
		// Reaching the destination cell clears the active route.
		Assert.Null(iw.RouteTarget);
	}

	[Fact]
	public void TheOverpassArrowStaysWhenShownAgainAndADetourIsGuidedFromItsEntry()
	{
		Play.ToWorld();
		Play.Place(2, 3, 0, -50);
		Play.Place(2, 2, 0, 50);
		// Runs twice, so the same overpass arrow must appear again on the second GPS request.
		for (int i = 0; i < 2; i++)
		{
			Play.Do("press HUD/GPS");
			Play.Do("press HUD/GPSDialog/Fuel");
			Assert.Equal("1千米", Play.Show("HUD/RouteDistance"));
			Assert.NotNull(GameObject.Find("Cell 2_2/StraightL"));
		}
		// Leaving the route to 1_2 removes the straight arrow and shows a U-turn.
		Play.Place(1, 2, 50, 0);
		Assert.Null(GameObject.Find("Cell 2_2/StraightL"));
		Assert.NotNull(GameObject.Find("Cell 1_2/UTurn"));
		Play.Place(1, 1, 0, 50);
		Assert.Equal(270f, GameObject.Find("Cell 2_1/EntryArrow").transform.localEulerAngles.y);
	}

	[Fact]
	public void TheMinimapIsRenderedOnceAndRenderedAgainForANewLevelVersion()
	{
		int renders = 0;
		// Counts one render per log line that starts with RenderMapCell.
		System.Action<string> count = s => { if (s.StartsWith("RenderMapCell")) renders++; };
		Debug.Logged += count;
		try
		{
			// Writes a leftover image before driving, to show that unrelated files survive the
			// cache handling.
			Play.ToWorld(beforeDriving: () => UnifiedIO.File.WriteBytes("oldworld0_0-9.jpg", new byte[0]));
			Assert.Equal(18, renders);
			// Exactly one cached world0_0-1.jpg exists. Its -1 suffix follows the map version,
			// which becomes -2 after the version bump below.
			Assert.Single(UnifiedIO.Directory.EnumerateFiles("", null, System.IO.SearchOption.TopDirectoryOnly), "world0_0-1.jpg");
			Assert.Contains("oldworld0_0-9.jpg", UnifiedIO.Directory.EnumerateFiles("", null, System.IO.SearchOption.TopDirectoryOnly));
			Play.Do("press HUD/MinimapBtn");
			Assert.True(IWMinimap.Instance.IsVisible());

			Play.Do("press HUD/DepotBtn");
			Play.Until(() => MenuGameManager.Instance != null, "back in the menu", 1000);
			renders = 0;
			Play.Restart();
			Play.Drive();
			// With the images already cached, a restart renders none.
			Assert.Equal(0, renders);

			string folder = System.IO.Path.Combine(Play.Folder, "Resources");
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "Maps"));
			System.IO.File.Copy(System.IO.Path.Combine(Resources.Folder, "FESData.json"), System.IO.Path.Combine(folder, "FESData.json"));
			string map = System.IO.File.ReadAllText(System.IO.Path.Combine(Resources.Folder, "Maps", "world.json"));
			// Copies the resources into a private folder and raises the map version from 1 to 2,
			// forcing all 18 cells to render again.
			System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "Maps", "world.json"), map.Replace("\"version\": 1", "\"version\": 2"));
			Resources.Folder = folder;
			Play.Restart();
			Play.Drive();
			Assert.Equal(18, renders);
			Assert.Single(UnifiedIO.Directory.EnumerateFiles("", null, System.IO.SearchOption.TopDirectoryOnly), "world0_0-2.jpg");
		}
		finally
		{
			// Unsubscribes and restores the resources folder even on failure, so later tests see
			// the defaults.
			Debug.Logged -= count;
			Resources.Folder = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");
		}
	}

	[Fact]
	public void NightTurnsTheHeadlightsOnAndTheBetaRainButtonStartsTheRain()
	{
		// Climate settings are set before driving. With them the world starts at night and the
		// headlamps are on.
		Play.ToWorld(beta: true, beforeDriving: () => { Play.Local.DayNightType = 2; Play.Local.RainMode = 1; });
		Assert.True(IWClimate.Instance.Night);
		Assert.True(Play.Vim.IsHeadlamps());
		Play.Do("press HUD/DevCompleteMission");
		Assert.NotNull(GameObject.Find(Truck.name + "/RainDrops"));
	}

	[Fact]
	public void AFrameRateUnderTwentyForThreeSecondsDropsToLowQuality()
	{
		Play.ToWorld();
		Assert.Equal(Quality.eHigh, Play.Local.GameQuality);
		// A 0.1 s step means 10 frames per second. After 30 frames (3 s) quality is still high;
		// after 25 more (5.5 s in total) it has dropped to low.
		Time.Step = 0.1f;
		try
		{
			Play.Frames(30);
			Assert.Equal(Quality.eHigh, Play.Local.GameQuality);
			Play.Frames(25);
			Assert.Equal(Quality.eLow, Play.Local.GameQuality);
		}
		finally
		{
			// Restores the 1/30 s step used by the other tests.
			Time.Step = 1f / 30f;
		}
	}
}
