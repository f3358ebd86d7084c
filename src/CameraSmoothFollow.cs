/*
 * Keeps a camera behind a target at a damped distance and height, facing along the target's
 * horizontal travel or its yaw. Each LateUpdate estimates velocity from the last position, eases
 * yaw and height, and lets a touch drag orbit the view. It also raycasts toward the ideal spot so
 * the camera moves in front of obstacles on CollisionLayers. Reset reseeds the position history
 * and snaps the camera into place.
 */
using UnityEngine;

public class CameraSmoothFollow : MonoBehaviour
{
	public float   Distance                 = 10.0f;
	public float   Height                   = 5.0f;
	public float   TargetHeightRatio		= 0.5f;
	public float   HeightDamping            = 2.0f; 
	public float   RotationDamping          = 3.0f;
	public bool    FollowVelocity           = true;

	public float   VelocityDamping          = 5.0f;
	public bool    Orbit					= true;
	public bool    AutoRotateBack			= true;
	public float   FOV                      = 45;
	
	public Transform Target;
	public LayerMask CollisionLayers;
	
	Vector3			_lastPos                = Vector3.zero;  
	Vector3			_currentVelocity        = Vector3.zero;
	float			_wantedRotationAngle;
	
	float			_mouseX;
	float			_mouseY;
	float			_orbitTime;
	Transform		_transf;
	bool			_orbitActive;
	
	int 			_orbitFingerId 			= -1;
	private Vector2	_lastTouchPos;
	/// <summary>
	/// Replaced in Start by the middle three fifths of the screen width, so dragging across that
	/// region orbits 180 degrees.
	/// </summary>
	private float 	_sensitivity			= 1920*2/5;

	private bool	_lockWhenOrbited 		= false;
	private bool	_orbited;

	private float	_dist;
	private float	_wantedDistance;
	private float 	_wantedHeight;
	
	/// <summary>
	/// Setting it clears the orbited flag; when locked, an orbited camera keeps its orbit yaw
	/// instead of swinging back.
	/// </summary>
	public bool LockWhenOrbited
	{
		set
		{
			_orbited = false;
			_lockWhenOrbited 		= value;
		}
	}
	
	void Start()
	{
		_transf = transform;
		_sensitivity = Screen.width / 5 * 4 - Screen.width / 5;
	}
	
	public void Reset()
	{
		if(!Target)
			return;
		
		_lastPos = Target.position;
		_wantedRotationAngle = Target.eulerAngles.y;
		_currentVelocity = Target.forward*2;
		_dist = Distance;
		_wantedHeight = Target.position.y+Height;
		_wantedDistance = Distance;
		
		float tempH = HeightDamping;
		float tempR = RotationDamping;
		float tempV = VelocityDamping;
		// A damping of 1000 makes a single LateUpdate reach every target; the original settings
		// are restored afterwards.
		HeightDamping = 1000;RotationDamping = 1000;VelocityDamping = 1000;
		LateUpdate();
		HeightDamping = tempH;RotationDamping = tempR;VelocityDamping = tempV;
	}
	

	void LateUpdate()
	{
		if(!Target)
			return;
		
		if(Time.deltaTime==0)
			return;
		
		// Calculate the current _currentVelocity of the target
		Vector3 newVelo = (Target.position - _lastPos) / Time.deltaTime;
		newVelo.y = 0;
		
		// The heading updates only above about 0.84 units per second (0.7 squared), so a stopped
		// target keeps its last direction.
		if(newVelo.sqrMagnitude>0.7f)
		{
			_currentVelocity = Vector3.Lerp(_currentVelocity, newVelo, VelocityDamping * Time.deltaTime);
			// Calculate the _rotation angle we have to move from our _transform rotation to look along the remembered vector
			_wantedRotationAngle = Mathf.Atan2(_currentVelocity.x, _currentVelocity.z) * Mathf.Rad2Deg;
		}
		_lastPos = Target.position;
		
		if(!FollowVelocity)
			_wantedRotationAngle = Target.eulerAngles.y;
        
		// _dist is the distance the camera actually uses. It approaches _wantedDistance at three
		// times HeightDamping per second, so collision pull-ins are gradual.
		_dist = Mathf.MoveTowards(_dist,_wantedDistance,Time.deltaTime*HeightDamping*3);
		
        float wantedHeight = _wantedHeight;
        float currentRotationAngle = _transf.eulerAngles.y;
        float currentHeight = _transf.position.y;
        
        // Damp the _rotation around the y-axis and the _height
		currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, _wantedRotationAngle, RotationDamping * Time.deltaTime);
		currentHeight = Mathf.Lerp(currentHeight, wantedHeight, HeightDamping * Time.deltaTime);
        
        // Convert the angle into a _rotation
		Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);
        
        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        Vector3 pos = Target.position;
		Quaternion r = currentRotation;
		
		if(Orbit)
		{
			if(Input.touchCount>0) 
			{
				foreach(Touch touch in Input.touches)
				{
					if(touch.phase== TouchPhase.Began && touch.position.x > Screen.width / 5 && touch.position.x < Screen.width / 5 * 4 && 
						touch.position.y > Mathf.RoundToInt(Screen.height*0.4f) &&
						touch.position.y< Screen.height/5*4 &&
						_orbitFingerId == -1 ) 
					{
						// A new drag starts from the current yaw so the view does not jump; only
						// horizontal movement orbits.
						_mouseX = _transf.eulerAngles.y;
						_mouseY = _transf.eulerAngles.x;
						_orbitActive = true;
						_orbitFingerId = touch.fingerId;
						_orbitTime = Time.time;
						_lastTouchPos = touch.position;
						_orbited = true;
						break;
					}
					else if(touch.phase== TouchPhase.Moved) 
					{
						if(touch.fingerId == _orbitFingerId)
						{
							_orbitTime = Time.time;
							
							float aH =(touch.position.x - _lastTouchPos.x) * 180 / _sensitivity;
							
							_lastTouchPos = touch.position;
							
							_mouseX += aH;
						}
					}
					else if(touch.phase== TouchPhase.Ended && touch.fingerId == _orbitFingerId)
					{
						_orbitActive = false;
						_orbitFingerId = -1;
					}
				}
			}
		
			// The orbit yaw holds while a finger is down, for 1.5 s after the last drag, when
			// AutoRotateBack is off, or when locked after an orbit. Otherwise _mouseX resets.
			if(_orbitActive || Time.time-_orbitTime<1.5f || !AutoRotateBack || _lockWhenOrbited && _orbited)
			{
				currentRotationAngle = _transf.eulerAngles.y;
				currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, _mouseX, Time.deltaTime * 4);
				r = Quaternion.Euler(0, currentRotationAngle, 0);
			}
			else
				_mouseX = 0;
		}
		
		// v is the ideal spot at full Distance and Height and is used only for the obstacle test;
		// pos is the damped spot the camera actually takes.
		Vector3 v = pos;
		v -= r * Vector3.forward * Distance;
		pos -= r * Vector3.forward * _dist;
		
		v.y = Target.position.y + Height;
		pos.y = currentHeight;
		
		RaycastHit hitInfo;
		Vector3 dir = v - Target.position;
		// A solid hit sets the wanted height to the hit point and the wanted distance to its
		// horizontal reach; a hit 5 away and 3 above gives 4. Trigger hits change nothing.
		if ( Physics.Raycast( Target.position, dir , out hitInfo, dir.magnitude , CollisionLayers ) )
		{
			if ( !hitInfo.collider.isTrigger )
			{
				Debug.DrawLine ( Target.position, hitInfo.point, Color.red );
				
				_wantedHeight = hitInfo.point.y;
				float yDiff	= hitInfo.point.y - Target.position.y ;
				_wantedDistance = Mathf.Sqrt ( hitInfo.distance*hitInfo.distance - yDiff*yDiff );
			}
		}
		else
		{
			_wantedDistance = Distance;
			_wantedHeight = Target.position.y + Height;
		}
        
        // Set the pos/rot of the camera
        Vector3 camPoint = Target.position + Vector3.up*Height*TargetHeightRatio;
		if(pos.y<camPoint.y)
			camPoint.y = pos.y-0.2f;
			
		_transf.position = pos;
        _transf.LookAt ( camPoint );
 	}
	
	void OnEnable()
	{
		GetComponent<Camera>().fieldOfView = FOV;
	}
}
