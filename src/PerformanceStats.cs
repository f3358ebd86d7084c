using UnityEngine;

/// <summary>Frames per second over the last second, shown in StatsLabel when ShowStats.</summary>
public class PerformanceStats : MonoBehaviour
{
	public UILabel StatsLabel;
	public bool ShowStats;

	int _frames;
	float _start = -1f;
	float _fps;

	public float FPS { get { return _fps; } }

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		if (_start < 0f) _start = now;
		_frames++;
		if (now - _start >= 1f)
		{
			_fps = _frames / (now - _start);
			_frames = 0;
			_start = now;
			if (ShowStats) StatsLabel.text = Mathf.RoundToInt(_fps) + " FPS";
		}
	}
}
