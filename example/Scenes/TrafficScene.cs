using UnityEngine;

/// <summary>The traffic level, loaded over the world when traffic is on: the traffic system, its car and two traffic lights.</summary>
public static class TrafficScene
{
	static GameObject _car;

	public static void Build()
	{
		if (_car == null) _car = Runtime.MakePrefab(B.Obj("TrafficCar"));
		B.Add<TrafficSystem>(B.Obj("TrafficSystem"), t =>
		{
			t.CarPrefab = _car;
			t.Lights = new[] { Light(t.transform, "LightA"), Light(t.transform, "LightB") };
		});
	}

	static TrafficLight Light(Transform parent, string name)
	{
		return B.Child<TrafficLight>(parent, name, l =>
		{
			l.GreenLight = B.Obj("Green", l.transform);
			l.YellowLight = B.Obj("Yellow", l.transform);
			l.RedLight = B.Obj("Red", l.transform);
		});
	}
}
