using UnityEngine;

/// <summary>
/// The world's day and weather: the time of day (0 midnight, 0.5 midday) runs over DayLength
/// seconds and moves the sun; rain comes and goes when CanRain, and RainCallback hears of each
/// change with [raining, active]. Snow and Outside are the weather's state kept with the vehicle.
/// </summary>
public class IWClimate : MonoBehaviour
{
	public Light Sun;
	/// <summary>How often rain starts, per second, when it may.</summary>
	public float RainChance = 1f / 600f;
	public float RainDuration = 120f;

	public bool CanRain;
	public float DayLength = 1200f;
	public float Snow;
	public float Outside;
	public SSTools.CallbackArg RainCallback;

	static IWClimate _instance;
	float _time;
	bool _rain;
	float _rainEnd;

	public static IWClimate Instance { get { return _instance; } }

	/// <summary>Night is from 0.75 to 0.25 of the day.</summary>
	public bool Night { get { return _time < 0.25f || _time > 0.75f; } }

	void Awake()
	{
		_instance = this;
	}

	public void SetTime(float time)
	{
		_time = time - Mathf.FloorToInt(time);
		UpdateSun();
	}

	/// <summary>Restores the weather saved with the vehicle: snow lying, and how wet it is outside.</summary>
	public void SetState(float snow, float outside)
	{
		Snow = snow;
		Outside = outside;
	}

	/// <summary>Starts the rain, or stops it when it is raining.</summary>
	public void SwitchRain()
	{
		SetRain(!_rain);
	}

	void SetRain(bool rain)
	{
		_rain = rain;
		_rainEnd = Time.time + RainDuration;
		Outside = rain ? 1f : Outside;
		if (RainCallback != null) RainCallback(new object[] { rain, enabled });
	}

	void Update()
	{
		_time += Time.deltaTime / DayLength;
		_time -= Mathf.FloorToInt(_time);
		UpdateSun();
		if (_rain && Time.time > _rainEnd) SetRain(false);
		else if (!_rain && CanRain && Random.Range(0f, 1f) < RainChance * Time.deltaTime) SetRain(true);
		if (!_rain) Outside = Mathf.MoveTowards(Outside, 0f, Time.deltaTime / RainDuration);
	}

	void OnEnable()
	{
		if (_rain && RainCallback != null) RainCallback(new object[] { true, true });
	}

	void OnDisable()
	{
		if (_rain && RainCallback != null) RainCallback(new object[] { true, false });
	}

	void UpdateSun()
	{
		Sun.transform.localEulerAngles = new Vector3(_time * 360f - 90f, 30f, 0);
		Sun.intensity = Night ? 0.1f : 1f;
	}
}
