using UnityEngine;

/// <summary>The firefighter on foot during a fire fight: walks with the movement axes.</summary>
public class FPSMovement : MonoBehaviour
{
	public float Speed = 3f;

	void Update()
	{
		transform.Translate(new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical")) * Speed * Time.deltaTime);
	}
}
