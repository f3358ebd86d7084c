// Stand-in for the camera path library: moves its camera along the path's points over
// animationDuration, forward or in reverse.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
	public Transform animationObject;
	public Transform[] points = new Transform[0];
	public float animationDuration = 1f;
	public float animationTime;
	int _direction;

	public void PlayForward() { _direction = 1; animationTime = 0f; }
	public void PlayReverse() { _direction = -1; animationTime = animationDuration; }
	public void Seek(float time) { animationTime = Mathf.Clamp(time, 0f, animationDuration); Place(); }

	void Update()
	{
		if (_direction == 0) return;
		animationTime += Time.deltaTime * _direction;
		if (animationTime <= 0f || animationTime >= animationDuration)
		{
			animationTime = Mathf.Clamp(animationTime, 0f, animationDuration);
			_direction = 0;
		}
		Place();
	}

	void Place()
	{
		if (animationObject == null || points.Length == 0) return;
		float f = animationDuration > 0f ? animationTime / animationDuration * (points.Length - 1) : 0f;
		int i = Mathf.Clamp(Mathf.FloorToInt(f), 0, points.Length - 1);
		int j = Mathf.Min(i + 1, points.Length - 1);
		animationObject.position = Vector3.Lerp(points[i].position, points[j].position, f - i);
	}
}
