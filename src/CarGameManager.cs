/*
 * Adds local vehicle spawning and shadow and far-clip quality settings to the game manager. The
 * spawn point, waypoint, character and fuel or toll hooks default to null or to doing nothing, for
 * subclasses to fill.
 */
using UnityEngine;

public class CarGameManager : GameManager 
{
	public Light	DirectionalLight;
	public Camera	MainCamera;
	
	protected GameObject		_localVehicle;
	public 	int					LocalTestVehicle						= -1;
	
	public GameObject LocalVehicle
	{
		get { return _localVehicle; }
	}
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	
	protected virtual Transform GetSpawnPoint(int vehicleid)
	{
		return null;
	}
	
	protected virtual void SpawnLocalVehicle(int vehicleID)
	{    
		// Exceptions anywhere in spawning are caught and discarded. If a vehicle is already
		// present, the method returns at once.
		try
		{	            
			if(_localVehicle!=null)
				return;
			
			Transform spawnPoint = GetSpawnPoint(vehicleID);
				
			Vector3 pos = spawnPoint.position;
			RaycastHit hit; 
			// Drops the spawn point onto ground on layer 12 up to 10 units below and lifts it 0.8;
			// the point is moved back after instantiation.
			if(Physics.Raycast(pos, -Vector3.up, out hit, 10, 1<<12))
			{
				spawnPoint.position = hit.point;
				spawnPoint.Translate(0.8f*Vector3.up);
			}
			
			_localVehicle = GameObject.Instantiate(GameData.GetVehicle(vehicleID).Prefab, spawnPoint.position, spawnPoint.rotation);
			_localVehicle.SetActive(true);
				
			spawnPoint.position = pos;
		 			
			// With ExtractChildObjects present, its main object becomes the local vehicle, the
			// listed objects are detached to the root, and the wrapper is destroyed.
			ExtractChildObjects eco = _localVehicle.GetComponent<ExtractChildObjects>();
			if(eco!=null)
			{
				_localVehicle = eco.MainObject;
				
				foreach(GameObject go in eco.Objects)
				 	go.transform.parent = null;
				GameObject.DestroyImmediate(eco.gameObject);
			
			}
		}
		catch(System.Exception) {}
	}
	
	public virtual TrafficWaypoint GetPlayerVehicleWaypoint()
	{
		return null;
	}
	
	private bool PossibleCollision(Vector3 pos)
	{
		return false;
	}
	
	protected override void Start () 
	{
		base.Start();
		
		// Shadows are soft when the local settings allow them and off otherwise. OnAutoLowQuality
		// reapplies this after cutting the far clip, to 150 by default.
		DirectionalLight.shadows = !_local.IsShadows()?LightShadows.None:LightShadows.Soft;
	}
	
	protected override void Update () 
	{
		base.Update();
	}
	
	public override void EnableCharacter(bool enable, bool input)
	{
	}
	
	public override void OnAutoLowQuality()
	{
		base.OnAutoLowQuality();
		
		MainCamera.farClipPlane = GetLowQualityCameraFarClip();
		DirectionalLight.shadows = !_local.IsShadows()?LightShadows.None:LightShadows.Soft;
	}
	
	protected virtual float GetLowQualityCameraFarClip()
	{
		return 150f;
	}
	
	public virtual void OnFuelStation(bool enable)
	{
	}
	
	public virtual void OnTollGate(bool enable, IWTollGate gate)
	{
	}
}
