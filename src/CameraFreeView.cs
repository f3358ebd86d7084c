/*
 * Drives a look-around camera placed at a target transform and turned by gamepad look axes or by a
 * drag in the central screen area. LateUpdate accumulates wanted yaw and pitch and eases toward
 * them. After two seconds without input it can ease back to a rest angle that leans with steering.
 * Yawing past -60 degrees tweens the camera between the target's first two children for an outside
 * view. Target and Controller must be set before OnEnable, which calls Reset.
 */
using UnityEngine;

public class CameraFreeView : MonoBehaviour
{
	public float	FOV						= 60;
	public float	LookTurnDegrees			= 10;
	public bool		AutoRotateBack;
	public float	sensitivityH			= 5;
 	public float	sensitivityV			= 5;
 	public float	dampingH				= 4;
	public float 	dampingV				= 4;
	public float 	moveSpeed				= 2;
	public float 	moveDamping				= 5;
	public float 	minV					= -30;
	public float 	maxV					= 50;
	public float 	minH					= -180;
	public float 	maxH 					= 180;

	private float 		m_rotH;
	private float 		m_rotV;
	private float		_LookTime;

	private Transform	_transf;
	private Transform	_target;
	private CarController		_controller;
	private float		_restRotationX;
	private float		_restRotationY;
	private float		_defaultRotationX;
	private float		_defaultRotationY;
	private Vector3 	m_Pos 					= Vector3.zero;
	private TweenTransform _tt;
	private float		_sample;
	private bool		_outside;
	private int 		_fingerId 				= -1;
	private Vector2 	_lastTouchPos;
	private float 		_sensitivity			= 1920*2/5;
	
	public Transform Target
	{
		set 
		{ 
			_target = value;
			if(_target.childCount>1)
			{
				_tt.from = _target.GetChild(0);
				_tt.to = _target.GetChild(1);
			}
		}
	}
	
	public CarController Controller
	{
		set { _controller = value; }
	}
	
	void Awake()
	{
		SetLocalEulerAngles(gameObject.transform.localEulerAngles); 
		_transf = transform;
		_tt = GetComponent<TweenTransform>();
		_tt.enabled = false;

		// This is the width of the touch region, the middle three fifths of the screen, so a drag
		// across it turns 180 degrees; a screen 1920 wide gives 1152.
		_sensitivity = Screen.width / 5 * 4 - Screen.width / 5;
	}
 	
	void OnEnable()
	{
		Reset();   
	}
	
	private void SetLocalEulerAngles( Vector3 Angles )
	{
		m_rotH = Angles.y;
		m_rotV = Angles.x;
		_defaultRotationX = Angles.x;
		_defaultRotationY = Angles.y;
	}
		
	public void Reset()
	{
		SetLocalEulerAngles(_target.localEulerAngles);
		_transf.localPosition = _target.localPosition;
		GetComponent<Camera>().fieldOfView = FOV;
		
		// A damping of 1000 makes a single LateUpdate snap the camera to its aim; the original
		// settings are restored afterwards.
		float tempH = dampingH;
		float tempV = dampingV;
		float tempM = moveDamping;
		dampingH = 1000;dampingV = 1000;moveDamping = 1000;
		LateUpdate();
		dampingH = tempH;dampingV = tempV;moveDamping = tempM;
	}

 	private void LateUpdate()
 	{
		if(Mathf.Abs(_controller.steerInput)>0.1f)
		{
			// Rest yaw leans by LookTurnDegrees times steering strength, signed by direction.
			// Example: 10 degrees at steer -0.5 gives -5.
			_restRotationY = Mathf.LerpAngle(0,LookTurnDegrees,Mathf.Abs(_controller.steerInput));
			if(_controller.steerInput<0)
				_restRotationY = -_restRotationY;
		}
		else
			_restRotationY = _defaultRotationY;
		_restRotationX = _defaultRotationX;
		
		if(GameManager.Instance().IsGamepad())
		{
			float aH = Input.GetAxis("Mouse X") * sensitivityH ;
			float aV = Input.GetAxis("Mouse Y") * sensitivityV ;
		
			if(aH!=0 || aV!=0)
			{	
				_LookTime = Time.time;
				m_rotH -= aH;
				m_rotV -= aV;
			}
		}

		if(Input.touchCount>0) 
		{
			foreach(Touch touch in Input.touches)
			{
				// Drags start only inside 20 to 80 percent of the width and 40 to 80 percent of
				// the height, with one finger tracked at a time.
				if(touch.phase== TouchPhase.Began && touch.position.x > Screen.width / 5 && touch.position.x < Screen.width / 5 * 4 && 
					touch.position.y > Mathf.RoundToInt(Screen.height*0.4f) &&
					touch.position.y< Screen.height/5*4 &&
					_fingerId == -1 ) 
				{
					_fingerId = touch.fingerId;
					_LookTime = Time.time;
					_lastTouchPos = touch.position;
					break;
				}
				else if(touch.phase== TouchPhase.Moved) 
				{
					if(touch.fingerId != _fingerId)
						continue;
					
					_LookTime = Time.time;
					
					float aH =(touch.position.x - _lastTouchPos.x) * 180 / _sensitivity;
                    float aV =(touch.position.y - _lastTouchPos.y) * 180 / _sensitivity;
					
					m_rotH += aH;
					m_rotV -= aV;
					
					_lastTouchPos = touch.position;
				}
				else if(touch.phase== TouchPhase.Ended && touch.fingerId == _fingerId)
				{
					_fingerId = -1;
				}
			}
		}
	
		m_rotV = ClampAngle(m_rotV,minV,maxV);
		
		// In outside mode the tween start is set to the current pose, then yaw maps to a sample:
		// -60 gives 0, -110 gives 0.5 and -160 gives 1.
		if(m_rotH<-60 && _tt.to!=null)
		{
			if(!_outside)
			{
				_outside = true;
				Transform t = _tt.from;
				t.position = _transf.position;
				t.rotation = _transf.rotation;
				_tt.from = t;
				_sample = 0;
			}
			
			m_rotH = ClampAngle(m_rotH,-160,maxH);
			float sample = 1 - (160-Mathf.Abs(m_rotH))/100;
			_sample = Mathf.MoveTowards(_sample,sample,Time.deltaTime*2);
			_tt.Sample(_sample, false);
		}
		else if(_outside)
		{
			// Returning eases the sample to 0, then restores the inside pose and rereads the
			// angles from it.
			_sample = Mathf.MoveTowards(_sample,0,Time.deltaTime*4);
			_tt.Sample(_sample, false);
			if(_sample==0)
			{
				_outside = false;
				_transf.localPosition = _target.localPosition;
				_transf.rotation = _tt.from.rotation;
				m_rotH = _transf.localEulerAngles.y;
				m_rotV = _transf.localEulerAngles.x;
			}
		}
		else if(Time.time-_LookTime<2 || !AutoRotateBack)
		{
			m_rotH = ClampAngle(m_rotH,minH,maxH);
			m_rotV = ClampAngle(m_rotV,minV,maxV);
			
			transform.localEulerAngles = new Vector3(Mathf.LerpAngle(transform.localEulerAngles.x,m_rotV,dampingV*Time.deltaTime),
							 					Mathf.LerpAngle(transform.localEulerAngles.y,m_rotH,dampingH*Time.deltaTime),
							 					transform.localEulerAngles.z);
		}
		else
		{
			transform.localEulerAngles = new Vector3(Mathf.LerpAngle(transform.localEulerAngles.x,_restRotationX,dampingV*Time.deltaTime),
							 					Mathf.LerpAngle(transform.localEulerAngles.y,_restRotationY,dampingH*Time.deltaTime),
							 					transform.localEulerAngles.z);
			m_rotH = transform.localEulerAngles.y;
			m_rotV = transform.localEulerAngles.x;
		}
 	}
	
	/// <summary>
	/// Wraps a into min..max in steps of 360; a value left in the gap returns the nearer limit.
	/// Example: 200 in -30..50 becomes -30, because it lies 130 from -30 but 150 from 50.
	/// </summary>
	private float ClampAngle( float a, float min, float max )
	{
		while(max<min)
			max += 360;
		
		while(a>max)
			a -= 360;
		
		while(a<min)
			a += 360;
		
		if(a>max)
		{
			if(a-(max+min)*0.5f<180)
				return max;
			else
				return min;
		}
		else
			return a;
	}
}
