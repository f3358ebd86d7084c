/*
 * Shows a display copy of the player's chosen vehicle in the garage and routes menu buttons to its
 * sub-sheets. SpawnVehicle keeps one instance in _activeVehicle and its id in _spawnedid, and
 * SetProperties applies the stored VehicleProperties to that instance and to the LCD. The wheels,
 * paints and accessories sheets receive the instance's VehicleInputManager before they are
 * activated, and their camera paths play only when the manager accepts the switch.
 */
using UnityEngine;
using Ralrevia;

public class GarageSheet : SSMenuSheet {
  public LCDVehicle LCD;
    
  public MenuSheet VehiclesSheet;
  public MenuSheet Pumps;
  public MenuSheet PowerTrain;
  public MenuSheet Upgrades;

  public WheelsSheet Wheels;  
  public PaintsSheet Paints;
  public AccessoriesSheet Accessories;

  public Transform VehicleSpawnLocation;
    
  public CameraPathAnimator ToWheelsAnim;    
  public CameraPathAnimator ToAccessoriesAnim;

  GameObject _activeVehicle;
  int _spawnedid = -1;

  public VehicleInputManager VIM { 
    get {
      return _activeVehicle.GetComponent<VehicleInputManager>();
    }
  }

  public void SpawnVehicle(int id) {
    // Asking again for the vehicle already spawned keeps the existing instance; _spawnedid starts
    // at -1, so the first call spawns.
    if (_spawnedid == id) return;

    if (_activeVehicle) {
      GameObject.DestroyObject(_activeVehicle);
    }
    _activeVehicle = null;

    VehicleProperties p = _data.GetVehicle(id);

    // The id is recorded before the null check, so an unknown id leaves no vehicle and later calls
    // with that id return early.
    _spawnedid = id;
    if (p == null) return;

    _activeVehicle = Instantiate(p.Prefab,
                                              VehicleSpawnLocation.position,
                                              VehicleSpawnLocation.rotation);

    VehicleInputManager vim = _activeVehicle.GetComponent<VehicleInputManager>();
   
    // Input is disabled and the exterior and interior objects are hidden, so the instance stays a
    // static display model.
    vim.enabled = false;
    foreach (var i in vim.ExteriorObjects) {
      i.SetActive(false);
    }

    foreach (var i in vim.InteriorObjects) {
      i.SetActive(false);
    }
      
    Drivetrain dt = _activeVehicle.GetComponent<Drivetrain>();

    dt.canStall = true;

    SetProperties(p);

    vim.SetSuspensionProperties(vim.GetComponent<Rigidbody>().mass, 0.9f, 1.1f);
  }

  public void OnVehicles() {
    _manager.ActivateSheet(VehiclesSheet, false, 0.6f);
  }

  public void OnPowertrain() {
    _manager.ActivateSheet(PowerTrain, false, 0.6f);
  }

  public void OnPumps() {
    _manager.ActivateSheet(Pumps, false, 0.6f);
  }

  public void OnUpgrades() {
    _manager.ActivateSheet(Upgrades, false, 0.6f);
  }

  public void OnWheels() {
    Wheels.VIM = _activeVehicle.GetComponent<VehicleInputManager>();    
    // The camera path plays only when the manager accepts the switch, and its duration serves as
    // the transition time.
    if (_manager.ActivateSheet(Wheels, false, ToWheelsAnim.animationDuration)) {
      ToWheelsAnim.PlayForward();
    }
  }

  public void OnPaints() {
    Paints.VIM = _activeVehicle.GetComponent<VehicleInputManager>();
    _manager.ActivateSheet(Paints, false, 1f);
  }

  public void OnAccessories() {
    Accessories.VIM = _activeVehicle.GetComponent<VehicleInputManager>();
    if (_manager.ActivateSheet(Accessories, false, ToAccessoriesAnim.animationDuration)) {
      ToAccessoriesAnim.PlayForward();
    }
  }


  /// <summary>
  /// Reapplies the stored properties of the spawned id to the instance and the LCD.
  /// </summary>
  public void ResetProperties() {
    VehicleProperties p = _data.GetVehicle(_spawnedid);
    SetProperties(p);
  }

  void SetProperties(VehicleProperties vp) {
    if (_activeVehicle == null) return;
    if (vp == null) return;

    Drivetrain dt = _activeVehicle.GetComponent<Drivetrain>();
    VehicleInputManager vim = _activeVehicle.GetComponent<VehicleInputManager>();
    vim.SetProperties(vp, false);

    if (LCD) {
      LCD.SetVehicle(vp, dt);
    }
  }

  public override void OnFadeInStarted() {
    base.OnFadeInStarted();
    SpawnVehicle(_local.VehicleID);
    // On re-entry with the same id SpawnVehicle returns early, so this call reapplies the
    // properties to the existing instance.
    VehicleProperties vp = _data.GetVehicle(_spawnedid);

    if (_activeVehicle != null && vp != null) {
      SetProperties(vp);
    }
  }

  public void WashVehicle() {
    VehicleInputManager vim = _activeVehicle.GetComponent<VehicleInputManager>();
    VehicleProperties vp = _data.GetVehicle(_spawnedid);
    // Dirt is set on both the stored properties and the live instance so the two agree.
    vp.Dirt = 1f;
    vim.Dirt = 1f;
  }
}
