/*
 * Tracks which IWCell the player is in by watching the player vehicle's traffic waypoint each
 * frame, and reports changes to IWManager.UpdatePlayerCell. A move into a cell that is still
 * loading is reported only once that cell finishes loading.
 */
using UnityEngine;

public class IWPlayer : MonoBehaviour
{
	private IWCell _cell;
	private TrafficWaypoint _waypoint;
	private CarGameManager _cgm;
	private Transform _transf;

	private static IWPlayer _instance;
	private bool _updated = true;

	public static IWPlayer Instance
	{
		get { return _instance; }
	}

	public IWCell Cell
	{
		get { return _cell; }
	}

	public TrafficWaypoint Waypoint
	{
		get { return _waypoint; }
	}

	public Transform Transf
	{
		get
		{
			if (_transf == null)
			{
				_transf = transform;
			}
			return _transf;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		_cgm = GameManager.Instance() as CarGameManager;
	}

	void Update()
	{
		if (_cgm != null)
		{
			if (_updated)
			{
				if (_waypoint != _cgm.GetPlayerVehicleWaypoint())
				{
					_waypoint = _cgm.GetPlayerVehicleWaypoint();
					if (_waypoint == null)
						return ;

					IWCell c = _waypoint.GetComponentInParent<IWCell>();
					if (c != _cell)
					{
						_cell = c;
						if (!c.IsLoading)
						{
							IWManager.Instance.UpdatePlayerCell(c, _waypoint);
						}
						else
						{
							// While _updated is false, the waypoint is not rechecked. The else
							// branch below reports the stored cell on the first frame it is no
							// longer loading.
							_updated = false;
						}
					}
				}
			}
			else if (_cell != null && !_cell.IsLoading)
			{
				_updated = true;
				IWManager.Instance.UpdatePlayerCell(_cell, _waypoint);
			}
		}
	}

	public void Initialize(IWCell cell, TrafficWaypoint spawnWaypoint)
	{
		// Values already held take precedence over the arguments until Reset clears them.
		if (_cell == null)
		{
			_cell = cell;
		}
		if (_waypoint == null)
		{
			_waypoint = spawnWaypoint;
		}
		IWManager.Instance.UpdatePlayerCell(_cell, _waypoint);
	}

	public void Reset()
	{
		_cell = null;
		_waypoint = null;
	}

	void OnEnable()
	{
		_instance = this;
	}

	void OnDisable()
	{
		// Only the registered instance clears the static, so disabling another copy leaves the
		// registration intact.
		if (_instance == this)
			_instance = null;
	}
}
