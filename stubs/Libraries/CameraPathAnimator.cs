// Stand-in for the camera path library: runs the animation's time over animationDuration, forward
// or in reverse; the scenes have no path for the camera to follow.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
	public float animationDuration = 1f;
	public float animationTime;
	int _direction;

	public void PlayForward() { _direction = 1; animationTime = 0f; }
	public void PlayReverse() { _direction = -1; animationTime = animationDuration; }
	public void Seek(float time) { animationTime = Mathf.Clamp(time, 0f, animationDuration); }

	void Update()
	{
		if (_direction == 0) return;
		animationTime += Time.deltaTime * _direction;
		if (animationTime <= 0f || animationTime >= animationDuration)
		{
			animationTime = Mathf.Clamp(animationTime, 0f, animationDuration);
			_direction = 0;
		}
	}
}
