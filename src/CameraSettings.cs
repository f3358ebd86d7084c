/*
 * Exposes a single inspector-editable height ratio that defaults to 0.5.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour
{
	public float			HeightRatio = 0.5f;
}
