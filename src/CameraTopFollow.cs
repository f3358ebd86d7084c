/*
 * Offsets the camera's local position by an amount that grows with the parent Drivetrain's speed,
 * averaged over ten frames. Reset finds the Drivetrain and the base position; without one, nothing
 * moves.
 */
using UnityEngine;

public class CameraTopFollow : MonoBehaviour
{
	public float	FOV							= 60;
	public float 	MaxSpeed					= 10;
	public float	MoveAmount					= 0;
	public float	ZoomAmount					= 0;
	
	float[] 		_smooth						= new float[10];
	
	Transform		_target;
	Drivetrain		_drivetrain;
	Vector3			_pos;
	Transform		_transf;
	int 			_idx;
	
	void Awake()
	{
		_transf = transform;
	}
	
	public void Reset()
	{
		_drivetrain = GetComponentInParent<Drivetrain>();
		if(_drivetrain!=null)
		{
			_target = _drivetrain.transform;
			_pos = _transf.localPosition;
		}
		
		GetComponent<Camera>().fieldOfView = FOV;
	}
	
	void LateUpdate()
	{
		if(_drivetrain!=null)
		{
			_idx = (_idx+1) % _smooth.Length;
			// Lerp clamps the fraction, so above MaxSpeed the offsets stay at full.
			_smooth[_idx] = Mathf.Lerp(0,1,_drivetrain.velo/MaxSpeed);
			
			float v = 0;
			foreach(float f in _smooth)
				v +=f;
			v/=_smooth.Length;
			
			Vector3 tempV = _pos;
			tempV.y += ZoomAmount*v;
			tempV.z += MoveAmount*v;
			_transf.localPosition = tempV;
		}
	}
}
