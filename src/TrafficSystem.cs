using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The traffic level: cars drive along the roads' waypoints near the player, stopping while the
/// clear-road callback asks them to make way; the traffic lights change in turn.
/// </summary>
public class TrafficSystem : MonoBehaviour
{
	public GameObject CarPrefab;
	public int MaxCars = 4;
	public float Speed = 10f;
	public float RespawnDelay = 5f;
	public float LightTime = 10f;
	public TrafficLight[] Lights;

	class Car
	{
		public GameObject Go;
		public TrafficWaypoint Target;
	}

	static TrafficSystem _instance;
	List<Car> _cars = new List<Car>();
	SSTools.IsCallbackArg _clearRoad;
	float _spawnAfter;
	float _lightTime;
	int _phase = 3;

	public static TrafficSystem Instance()
	{
		return _instance;
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this) _instance = null;
	}

	public void SetClearRoadCallback(SSTools.IsCallbackArg callback)
	{
		_clearRoad = callback;
	}

	/// <summary>Takes every car off the road; new ones come after RespawnDelay, or on Resume.</summary>
	public void Clear()
	{
		foreach (Car c in _cars) Destroy(c.Go);
		_cars.Clear();
		_spawnAfter = Time.time + RespawnDelay;
	}

	public void Resume()
	{
		_spawnAfter = 0f;
	}

	void Update()
	{
		UpdateLights();
		if (Time.time >= _spawnAfter && _cars.Count < MaxCars) Spawn();
		foreach (Car c in _cars.ToArray()) Drive(c);
	}

	void Spawn()
	{
		TrafficWaypoint[] points = FindObjectsOfType<TrafficWaypoint>();
		if (points.Length == 0) return;
		TrafficWaypoint wp = points[Random.Range(0, points.Length)];
		if (wp.Destinations.Length == 0) return;
		Car c = new Car { Go = Instantiate(CarPrefab, wp.Transf.position, wp.Transf.rotation), Target = wp.Destinations[0] };
		_cars.Add(c);
	}

	void Drive(Car c)
	{
		if (c.Target == null)
		{
			Destroy(c.Go);
			_cars.Remove(c);
			return;
		}
		Transform t = c.Go.transform;
		if (_clearRoad != null && _clearRoad(t.position)) return;
		Vector3 to = c.Target.Transf.position - t.position;
		float step = Speed * Time.deltaTime;
		if (to.magnitude > step)
		{
			t.position += to.normalized * step;
			t.LookAt(c.Target.Transf.position);
			return;
		}
		t.position = c.Target.Transf.position;
		TrafficWaypoint[] next = c.Target.Destinations;
		c.Target = next.Length > 0 ? next[Random.Range(0, next.Length)] : null;
	}

	/// <summary>Two groups of lights take turns: green, yellow, then red while the other group goes.</summary>
	void UpdateLights()
	{
		if (Time.time < _lightTime) return;
		_lightTime = Time.time + LightTime;
		_phase = (_phase + 1) % 4;
		for (int i = 0; i < Lights.Length; i++)
		{
			int p = (_phase + (i % 2) * 2) % 4;
			if (p == 0) Lights[i].SetGreen();
			else if (p == 1) Lights[i].SetYellow();
			else Lights[i].SetRed();
		}
	}
}
