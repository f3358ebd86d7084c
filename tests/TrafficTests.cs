/*
 * Runs the world through Play helpers, stepping frames and polling with Play.Until, to check
 * traffic cars, pedestrians and traffic lights. Cars are found again on each read by scanning the
 * scene, so only cars alive at that moment are counted.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Traffic, pedestrians and traffic lights.</summary>
public class TrafficTests
{
	/// <summary>
	/// Each read scans every Transform for the spawned clone name. Cars destroyed since an earlier
	/// read are absent, and old references compare equal to null.
	/// </summary>
	static GameObject[] Cars { get { return Object.FindObjectsOfType<Transform>().Where(t => t.name == "TrafficCar(Clone)").Select(t => t.gameObject).ToArray(); } }

	[Fact]
	public void TrafficDrivesWhenOnAndIsNotLoadedWhenOff()
	{
		// Traffic is switched off before driving starts, so no TrafficSystem instance is created.
		Play.ToWorld(beforeDriving: () => Play.Local.Traffic = false);
		Assert.Null(TrafficSystem.Instance());

		Play.ToWorld();
		Assert.NotNull(TrafficSystem.Instance());
		Play.Until(() => Cars.Length == 4, "four cars drive");
		// Records each car's position so that, ten frames later, at least one car that still
		// exists must have moved.
		var before = Cars.ToDictionary(c => c, c => c.transform.position);
		Play.Frames(10);
		Assert.Contains(before, p => p.Key != null && p.Key.transform.position != p.Value);
	}

	[Fact]
	public void CarsNearTheBeaconsMakeWayAndTrafficIsClearedOnAnOriginShiftAndResumed()
	{
		Play.ToWorld();
		Play.Until(() => Cars.Length == 4, "four cars drive");
		Play.Do("press HUD/BeaconsBtn");
		GameObject[] cars = Cars;
		// With the beacons on, cars placed 10 units across and 10 ahead of the truck must not move
		// for ten frames.
		foreach (GameObject c in cars) c.transform.position = Play.Vim.transform.position + new Vector3(10, 0, 10);
		Play.Frames(10);
		Assert.All(cars, c => Assert.Equal(Play.Vim.transform.position + new Vector3(10, 0, 10), c.transform.position));
		// At 80 units away the cars are out of reach, and at least one surviving car moves again.
		foreach (GameObject c in cars) c.transform.position = Play.Vim.transform.position + new Vector3(80, 0, 10);
		Play.Frames(10);
		Assert.Contains(cars, c => c != null && c.transform.position != Play.Vim.transform.position + new Vector3(80, 0, 10));

		Play.Place(1, 0, -50, -2);
		Play.Do("press HUD/HelpButton");
		Play.Until(() => GameObject.Find("HUD/Help") != null, "the help dialog opens");
		// The origin shift puts the player's cell back at zero, while the truck keeps its -50 x
		// offset, compared to one decimal place.
		Assert.Equal(Vector3.zero, IWPlayer.Instance.Cell.Transf.position);
		Assert.Equal(-50f, Play.Vim.transform.position.x, 1);
		// The shift clears all traffic, and Resume must bring cars back within two frames.
		Assert.Empty(Cars);
		TrafficSystem.Instance().Resume();
		Play.Frames(2);
		Assert.NotEmpty(Cars);
	}

	[Fact]
	public void PedestriansTurnBackAtADeadEndAndTheDeadStay()
	{
		Play.ToWorld();
		Play.Place(1, 1, 0, 0);
		IWNPCMovement walker = Host.Find("World/Cell 1_1/Pedestrian").GetComponent<IWNPCMovement>();
		IWNPCTarget[] targets = IWPlayer.Instance.Cell.GetComponentsInChildren<IWNPCTarget>();
		// Waits up to 1000 for the walker to arrive at the third target, which is the dead end.
		Play.Until(() => walker.LastTarget == targets[2], "the pedestrian reaches the dead end", 1000);
		// Turning back means the next target is the previous one, targets[1].
		Assert.Same(targets[1], walker.Target);
		walker.SetDead(true);
		Vector3 at = walker.transform.position;
		// A dead walker must keep exactly the same position across 30 frames.
		Play.Frames(30);
		Assert.Equal(at, walker.transform.position);
	}

	[Fact]
	public void TrafficLightsChangeInTurn()
	{
		Play.ToWorld();
		TrafficLight a = Host.Find("TrafficSystem/LightA").GetComponent<TrafficLight>();
		TrafficLight b = Host.Find("TrafficSystem/LightB").GetComponent<TrafficLight>();
		// While A is green, B must be red; A then goes yellow, then red as B turns green.
		Play.Until(() => a.GreenLight.activeSelf, "light A turns green", 700);
		Assert.True(b.RedLight.activeSelf);
		Play.Until(() => a.YellowLight.activeSelf, "then yellow", 400);
		Play.Until(() => a.RedLight.activeSelf && b.GreenLight.activeSelf, "then red while B goes", 400);
	}
}
