/*
 * Runs one driving and firefighting session in a streamed cell world, sitting between the world
 * manager, the vehicle, the HUD, the climate and a remote API. Start restores saved fire state,
 * wires the HUD buttons and event handlers, and loads the map. Update waits for the world to
 * report ready, then spawns the vehicle on the next frame. Fires cycle between an active
 * dictionary and a cooling-down dictionary on a one-second timer. Paid or ad-funded services go
 * through API requests whose callbacks update funds and tokens. Exits write vehicle and fire state
 * back into GameData for the next session.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

public class IWGameManager : CarGameManager
{
  /// <summary>
  /// Cool-down added to SSTools.Seconds() stamps before an extinguished or burnt-out fire is reset
  /// and can be drawn again; it is in the same units as those stamps.
  /// </summary>
  public int ResetTime = 86400;
  /// <summary>
  /// Indexed by the integer value of the profile's InputMode; only the matching entry is active
  /// when no gamepad is found.
  /// </summary>
  public PlayerInput[] PlayerInput;
  public GearboxType TestGearbox;
  public SSNotification Notification;
  public string TrafficLevel;
  public FPSMovement FPSCharacter;
  /// <summary>
  /// Time.time at Start; StartExit subtracts it to get the session's play time.
  /// </summary>
  protected float _gameStartTime;
  protected Transform _spawnPoint;
  protected vp_Timer _fadeInTimer;
  protected vp_Timer _fireUpdateTimer;
  protected vp_Timer _resourceTimer;
  protected GameMenuHelper _gmh;
  protected VehicleInputManager _vim;
  protected IWManager _iw;
  protected bool _iwready;
  protected int _depotItems;
  protected APIManager _api;
  protected Job _job;
  /// <summary>
  /// Side through which the vehicle entered its current cell, set by OnIWCellChanged and
  /// GetSpawnPoint; arrows and HelpResetVehicle read it.
  /// </summary>
  protected IWDirection _activeCellEntry;
  /// <summary>
  /// Fire the player is being guided to. OnFireUpdate never retires it while it stays set, and
  /// Update pulses the GPS button while it is null.
  /// </summary>
  protected FireObjectData _activefod;
  /// <summary>
  /// True while the seeded depot fire from Start is waiting for the first cell change to show the
  /// depot exit arrow. Any navigation that starts earlier clears it.
  /// </summary>
  protected bool _spawnNavigate = true;
  /// <summary>
  /// One-shot guard for the out-of-fuel message. The help flows re-arm it and use its value to
  /// choose between resetting the vehicle and only refuelling.
  /// </summary>
  protected bool _checkFuel = true;
  /// <summary>
  /// Fires still burning, keyed by fire number; OnFireUpdate escalates, retires and refills these.
  /// </summary>
  protected Dictionary<int, FireObjectData> _activefires = new Dictionary<int, FireObjectData>();
  /// <summary>
  /// Extinguished or burnt-out fires waiting for their ResetTime, keyed by fire number, before they
  /// leave this set.
  /// </summary>
  protected Dictionary<int, FireObjectData> _exfires = new Dictionary<int, FireObjectData>();
  protected Dictionary<int, int> _containers = new Dictionary<int, int>();
  protected Stats _stats;
  /// <summary>
  /// Per-key pools of inactive instances used by CreateCacheObject and ReleaseCacheObject.
  /// </summary>
  protected Dictionary<string, BetterList<GameObject>> _objectCache = new Dictionary<string, BetterList<GameObject>>();
  private IWTollGate _iwTollGate = null;
  /// <summary>
  /// SSTools.Seconds() when the current fire fight began; OnFireCompleted turns it into
  /// ExtinguishTime.
  /// </summary>
  private int _fstart;
  /// <summary>
  /// Depot item count taken just before a fire fight; the reward screen shows how many items became
  /// available since then.
  /// </summary>
  private int _fitems;
  /// <summary>
  /// Deadline for the idle GPS pulse in Update; it keeps being pushed out while a fire is targeted.
  /// </summary>
  private float _inactiveTime;
  /// <summary>
  /// When the GPS pulse should stop; zero means no pulse is pending.
  /// </summary>
  private float _notificationTime;
  /// <summary>
  /// UpdateWaterAmount skips non-forced updates until this time, so the label refreshes at most
  /// once per second.
  /// </summary>
  private float _waterUpdateTime;
  private float _prevWaterAmount;
  /// <summary>
  /// One queued request to switch the shared resource panel to funds (funds true) or water, with
  /// the action to run once that panel shows.
  /// </summary>
  private class ResourceUpdateData
  {
    public SSTools.Callback callback;
    public bool funds;
  }
  /// <summary>
  /// FIFO of panel switches; TickResourceUpdates takes at most one per frame.
  /// </summary>
  private BetterList<ResourceUpdateData> _resourceUpdates = new BetterList<ResourceUpdateData>();
	/// <summary>
	/// Which panel is currently shown: true for funds, false for water.
	/// </summary>
	private bool _resourcesFunds = false;
	private bool _resourceUpdateInProgress = false;
	/// <summary>
	/// Switch whose shrink/grow tweens are running; while it is set, new funds and water updates
	/// are queued instead of applied.
	/// </summary>
	private ResourceUpdateData _currentResourceUpdate = null;
	private vp_Timer _enableAdsTimer;

  public APIManager Api
  {
    // Fetched lazily from the singleton on first use and cached.
    get
    {
      if (_api == null) _api = APIManager.Instance;
      return _api;
    }
  }

  public VehicleInputManager VIM
  {
    get { return _vim; }
  }

  public Stats Stats
  {
    get
    {
      // Created on first access by adding a stats record to the active profile, then cached. Later
      // reads return the same object.
      if (_stats == null)
      {
        _stats = global::LocalPlayer.Instance().ActiveProfile.AddStats();
        _stats.VehicleId = _local.VehicleID;
      }
      return _stats;
    }
  }

  protected override void Start()
  {
    base.Start();
    _iw = IWManager.Instance;
    _api = Api;
    _gameStartTime = Time.time;
    // A gamepad counts as present only when the first reported joystick name is non-empty. Empty
    // entries can appear for disconnected devices.
    var joystickNames = Input.GetJoystickNames();
    if (joystickNames.Length > 0 && joystickNames[0].Length > 0)
    {
      // The hidden gamepad input replaces every on-screen PlayerInput, so all of them are
      // deactivated.
      _gamepadInput = new GameObject("__gamepad__") { hideFlags = HideFlags.HideAndDontSave }.AddComponent<GamepadPlayerInput>();
      for (int i = 0; i < PlayerInput.Length; i++) PlayerInput[i].gameObject.SetActive(false);
    }
    else
    {
      for (int i = 0; i < PlayerInput.Length; i++) PlayerInput[i].gameObject.SetActive((int)_local.InputMode == i);
    }
    // Low quality uses the virtual GetLowQualityCameraFarClip, so derived managers can change the
    // short clip distance.
    if (_local.GameQuality != Quality.eLow) MainCamera.farClipPlane = 260;
    else MainCamera.farClipPlane = GetLowQualityCameraFarClip();
    PerfStats.ShowStats = Globals.ShowFPS;
    PerfStats.StatsLabel.gameObject.SetActive(Globals.ShowFPS);
    _gmh = GameMenuHelper.Instance;
    if (_gmh != null)
    {
      // In beta builds the dev button toggles rain instead of its usual handler.
      if (Globals.Beta)
      {
        _gmh.DevCompleteMission.onClick.Clear();
        _gmh.DevCompleteMission.onClick.Add(new EventDelegate(OnStartRain));
      }
      _gmh.DevCompleteMission.gameObject.SetActive(Globals.Beta);
      _gmh.Debug.gameObject.SetActive(Globals.Beta);
      _gmh.ExitButton.onClick.Add(new EventDelegate(OnExitButton));
      _gmh.QuitYes.onClick.Add(new EventDelegate(OnQuit_Yes));
      _gmh.QuitNo.onClick.Add(new EventDelegate(OnQuit_No));
      _gmh.DriverCamera.onClick.Add(new EventDelegate(ChangeCamera));
      _gmh.FuelBtn.onClick.Add(new EventDelegate(OnFuelStationBtn));
      _gmh.TollBtn.onClick.Add(new EventDelegate(OnTollGateBtn));
      _gmh.GPS.onClick.Add(new EventDelegate(OnOpenGPSBtn));
      _gmh.CruiseControl.onClick.Add(new EventDelegate(OnCruiseControl));
      _gmh.HelpButton.onClick.Add(new EventDelegate(OnHelp));
      _gmh.Wipers.onClick.Add(new EventDelegate(OnWipersButton));
      _gmh.Headlights.onClick.Add(new EventDelegate(ChangeHeadlights));
      _gmh.HeadlightBeam.onClick.Add(new EventDelegate(ChangeBeam));
      _gmh.MinimapBtn.onClick.Add(new EventDelegate(OnMinimap));
      _gmh.CarwashBtn.onClick.Add(new EventDelegate(OnCarwashBtn));
      _gmh.FireBtn.onClick.Add(new EventDelegate(OnFireBtn));
      _gmh.HydrantBtn.onClick.Add(new EventDelegate(OnWaterHydrantBtn));
      _gmh.BeaconsBtn.onClick.Add(new EventDelegate(OnBeaconsBtn));
      _gmh.DepotBtn.onClick.Add(new EventDelegate(OnDepotBtn));
      _gmh.ParkingBrake.onClick.Add(new EventDelegate(OnParkingBrake));
      _gmh.AdjustSeatBtn.onClick.Add(new EventDelegate(OnAdjustSeat));
    }
    // A zero change still routes through the resource queue, which switches the panel to funds and
    // writes the label.
    UpdateFunds(0);
    OverlayManager.Instance.SetBlack();
    _iw.OnPathUpdated += OnIWPathUpdated;
    _iw.OnTargetReached += OnIWTargetReached;
    _iw.OnCellChanged += OnIWCellChanged;
    _iw.OnNextTarget += OnIWNextTarget;
    IWClimate.Instance.RainCallback += OnRainStateChanged;
    // The climate stays disabled until OnIWReady sets its real day length and time.
    IWClimate.Instance.DayLength = 100001;
    IWClimate.Instance.enabled = false;
    // Each saved entry is a list whose first element is the fire number. Entries are deserialized
    // into the shared GameData objects, but only those whose timer is still in the future are
    // tracked again.
    if (GameData.FodData != null)
    {
      IDictionary fodata = GameData.FodData;
      int curtime = SSTools.Seconds();
      if (fodata.Contains("fires"))
      {
        foreach (IList fire in fodata["fires"] as IList)
        {
          int num = Convert.ToInt32(fire[0]);
          FireObjectData fod = GameData.GetFireObjectDataNum(num);
          fod.Deserialize(fire);
          if (fod.FireTime > curtime) _activefires.Add(num, fod);
        }
      }
      if (fodata.Contains("exfires"))
      {
        foreach (IList fire in fodata["exfires"] as IList)
        {
          int num = Convert.ToInt32(fire[0]);
          FireObjectData fod = GameData.GetFireObjectDataNum(num);
          fod.Deserialize(fire);
          if (fod.ResetTime > curtime) _exfires.Add(num, fod);
        }
      }
    }
    // Cleared so the saved fire state is consumed only once; StartLevelLoad writes it back on
    // exit.
    GameData.FodData = null;
    if (_local.RealGameplay)
    {
      LocalTestVehicle = _local.VehicleID;
    }
    VehicleProperties vprop = GameData.GetVehicle(LocalTestVehicle);
    // A player with no fires yet, starting in the depot with nothing burning, gets fire 356 at its
    // maximum level. Its timer is 300 + 30*Category + 30*MaxLod seconds from now, and it becomes
    // the navigated fire.
    if (_local.Fires == 0 && vprop.InDepot && _activefires.Count == 0)
    {
      FireObjectData fod = GameData.GetFireObjectDataNum(356);
      fod.FireLod = fod.MaxLod;
      fod.FireTime = SSTools.Seconds() + 60*5 + 30*fod.Category + fod.FireLod*30;
      _activefires.Add(356, fod);
      _activefod = fod;
      _spawnNavigate = true;
    }
    else
      _spawnNavigate = false;
    // The first call runs immediately and starts OnFireUpdate's self-rescheduling one-second
    // timer. It fills _activefires up to four before the world is ready.
    OnFireUpdate();
    // The first GPS pulse can come 30 seconds after start; later ones come every 35 seconds.
    _inactiveTime = Time.time + 30;
    if (vprop)
    {
      // Forced, so the water label is written even though _prevWaterAmount starts at zero.
      UpdateWaterAmount(vprop.Water, vprop.WaterCapacity, true);
      IWClimate.Instance.SetState(vprop.Snow, vprop.Outside);
      string mapname = _iw.SavePath;
      if (!string.IsNullOrEmpty(vprop.WorldMap)) mapname = "Assets/Maps/" + vprop.WorldMap;
      _iw.LoadWorld(mapname);
    }
    // Baseline for the GPS screen's count of items unlocked during this session.
    _depotItems = GameData.AvailableItemCount(_local.Funds, _local.Fires);
    AchievementManager.Instance.UnlockCallback = OnAchievementUnlocked;
    // First tick of the ten-second timer that alternates the funds and water panels.
    _resourceTimer = vp_Timer.In(10.0f, OnResourceTimer, 1, 0.0f);
  }

  void OnEnable()
  {
    SceneManager.sceneLoaded += SceneManager_sceneLoaded;
  }

  void SceneManager_sceneLoaded(Scene scene, LoadSceneMode arg1)
  {
    // Only the additive traffic scene carries the traffic system that takes the clear-road
    // callback.
    if (scene.name == TrafficLevel)
    {
      TrafficSystem ts = TrafficSystem.Instance();
      if (ts) ts.SetClearRoadCallback(NeedFreeRoad);
    }
  }

  void OnDisable()
  {
    SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
  }

  protected override void Awake()
  {
    base.Awake();
    // In test mode the test vehicle id is copied into the profile, so later lookups through
    // VehicleID find it. Start does the reverse for real gameplay.
    if (!_local.RealGameplay)
    {
      _local.VehicleID = LocalTestVehicle;
    }
  }

  protected override void Update()
  {
    base.Update();
    // The spawn check runs before the readiness check, so the vehicle spawns on the frame after
    // OnIWReady. By then PrepareGameplay has already read LocalTestVehicle. Setting it to -1 first
    // makes the spawn happen once.
    if (_iwready && LocalTestVehicle != -1)
    {
      int vid = LocalTestVehicle;
      LocalTestVehicle = -1;
      SpawnLocalVehicle(vid);
    }
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      if (_gmh.QuitConfirm.activeSelf) OnQuit_No();
      else ShowQuitConfirm();
    }
    if (!_iwready)
    {
      _iwready = IWManager.Instance.IsReady();
      if (_iwready)
      {
        OnIWReady();
      }
      else if (IWMinimap.Instance != null)
      {
        OverlayManager.Instance.SetText("准备..." + IWMinimap.Instance.Progress + "%");
      }
    }
    // Fires once when the tank is empty and the vehicle is nearly still, unless an overlay
    // transition is playing. Choosing the message opens the help dialog.
    if (_checkFuel && _vim && _vim.GetFuelLevel() == 0 && Mathf.Abs(_vim.Velocity) < 0.1f && !OverlayManager.Instance.IsPlaying())
    {
      _checkFuel = false;
      MessageManager.Instance.AddMessage("你没有燃料了!", "信息", () => { OnHelp(); });
    }
    // With no targeted fire the GPS button ping-pongs for five seconds every 35 seconds. Targeting
    // a fire keeps pushing the deadline 30 seconds ahead.
    if (_activefod == null)
    {
      if (_inactiveTime < Time.time)
      {
        _inactiveTime = Time.time + 35;
        TweenColor tc = _gmh.GPS.GetComponent<TweenColor>();
        tc.style = UITweener.Style.PingPong;
        tc.PlayForward();
        _notificationTime = Time.time + 5.0f;
      }
    }
    else
    {
      _inactiveTime = Time.time + 30;
    }
    if (_notificationTime > 0.0f && _notificationTime < Time.time)
    {
      _notificationTime = 0.0f;
      TweenColor tc = _gmh.GPS.GetComponent<TweenColor>();
      tc.ResetToBeginning();
      tc.Sample(0.0f, true);
      tc.enabled = false;
    }
    // The network indicator shows while the API has waited more than a second, or while N is held.
    _gmh.Network.SetActive(_api.WaitTime > 1.0f || Input.GetKey(KeyCode.N));
    // Runs every frame so queued panel switches advance one at a time.
    TickResourceUpdates();
  }

  /// <summary>
  /// Reuses a pooled instance for the key when one exists. Otherwise it instantiates the prefab
  /// into the pool first, so both paths return through the same pop, placement and activation.
  /// </summary>
  public GameObject CreateCacheObject(string key, GameObject prefab, Vector3 pos, Quaternion rot)
  {
    if (!_objectCache.ContainsKey(key))
    {
      _objectCache.Add(key, new BetterList<GameObject>());
    }
    BetterList<GameObject> objlist = _objectCache[key];
    if (objlist.Count == 0)
    {
      objlist.Add(GameObject.Instantiate(prefab, pos, rot));
    }
    GameObject go = objlist.Pop();
    go.transform.position = pos;
    go.transform.rotation = rot;
    go.SetActive(true);
    return go;
  }

  /// <summary>
  /// Deactivates and unparents the object before pooling, so a pooled instance does not follow or
  /// show under its old parent. Null objects are ignored.
  /// </summary>
  public void ReleaseCacheObject(string key, GameObject obj)
  {
    if (obj == null) return;
    obj.SetActive(false);
    obj.transform.parent = null;
    if (!_objectCache.ContainsKey(key))
    {
      _objectCache.Add(key, new BetterList<GameObject>());
    }
    _objectCache[key].Add(obj);
  }

  void OnIWCellChanged(object arg)
  {
    // The event argument is an object array of the new cell and the waypoint it was entered by.
    object[] oa = arg as object[];
    IWCell cell = oa[0] as IWCell;
    TrafficWaypoint wp = oa[1] as TrafficWaypoint;
    string newcell = cell.GetKey();
    VehicleProperties vehprop = GameData.GetVehicle(_local.VehicleID);
    // Sides are tested in the order east, west, north, south, and the first side that is both an
    // exit and matches the waypoint wins. When none match, the previous entry and SpawnCell are
    // kept.
    if (cell.IsExit(IWDirection.IWEast) && cell.IsEastEntry(wp))
    {
      _activeCellEntry = IWDirection.IWEast;
      // Stored as the cell key, a space and the enum name, for example "0_0 IWEast". ParseSpawn
      // finds "East" inside the second part when the vehicle is next spawned.
      vehprop.SpawnCell = newcell + " " + IWDirection.IWEast.ToString();
    }
    else if (cell.IsExit(IWDirection.IWWest) && cell.IsWestEntry(wp))
    {
      _activeCellEntry = IWDirection.IWWest;
      vehprop.SpawnCell = newcell + " " + IWDirection.IWWest.ToString();
    }
    else if (cell.IsExit(IWDirection.IWNorth) && cell.IsNorthEntry(wp))
    {
      _activeCellEntry = IWDirection.IWNorth;
      vehprop.SpawnCell = newcell + " " + IWDirection.IWNorth.ToString();
    }
    else if (cell.IsExit(IWDirection.IWSouth) && cell.IsSouthEntry(wp))
    {
      _activeCellEntry = IWDirection.IWSouth;
      vehprop.SpawnCell = newcell + " " + IWDirection.IWSouth.ToString();
    }
    if (_iw.Cells[cell.GetKey()].sublevel != null) newcell += " - " + _iw.Cells[cell.GetKey()].sublevel.Name;
    GameMenuHelper.Instance.Debug.text = newcell;
    // Only the first cell change after the seeded depot fire shows the depot's south exit arrow.
    if (_spawnNavigate)
    {
      _spawnNavigate = false;
      IWFireDepotCell depot = cell as IWFireDepotCell;
      if (depot)
      {
        depot.ShowDepotExitDirection(IWDirection.IWSouth);
      }
    }
  }
  
  void OnIWPathUpdated(object arg)
  {
    IWManager.IWRouteData route = arg as IWManager.IWRouteData;
    if (route != null)
    {
      // Remaining cells excluding the current one: a 6-cell path at index 2 shows 3.
      SetTravelingDistance(route.path.Count - route.pathidx - 1);
    }
  }
  
  void OnIWTargetReached(object arg)
  {
    // The argument is an object array of the destination and the route used.
    object[] oa = arg as object[];
    IWDestination dest = oa[0] as IWDestination;
    IWManager.IWRouteData route = oa[1] as IWManager.IWRouteData;
    IWFuelStation station = dest.Asset as IWFuelStation;
    if (station != null)
    {
      IWFuelStationCell fsc = station.GetComponentInParent<IWFuelStationCell>();
      if (fsc && route != null && route.path.Count > 0)
      {
        // The last path element's entry side tells which arrow to light at a fuel station or
        // depot.
        IWDirection dir = route.path[route.path.Count - 1].entry;
        fsc.ResetDirectionArrows();
        fsc.ShowFuelEntryDirection(dir);
      }
    }
    else
    {
      IWFireDepot fd = dest.Asset as IWFireDepot;
      if (fd != null)
      {
        IWFireDepotCell fdc = fd.GetComponentInParent<IWFireDepotCell>();
        if (fdc != null && route != null && route.path.Count > 0)
        {
          IWDirection dir = route.path[route.path.Count - 1].entry;
          fdc.ResetDirectionArrows();
          fdc.ShowDepotEntryDirection(dir);
        }
      }
    }
    // Hidden on arrival so the last distance value does not linger.
    _gmh.RouteDistance.gameObject.SetActive(false);
  }

  /// <summary>
  /// Same arrow logic as OnIWTargetReached for the next stop of a route, but the distance label
  /// stays visible.
  /// </summary>
  void OnIWNextTarget(object arg)
  {
    object[] oa = arg as object[];
    IWDestination dest = oa[0] as IWDestination;
    IWManager.IWRouteData route = oa[1] as IWManager.IWRouteData;
    IWFireDepot fd = dest.Asset as IWFireDepot;
    if (fd != null)
    {
      IWFireDepotCell fdc = fd.GetComponentInParent<IWFireDepotCell>();
      if (fdc != null && route != null && route.path.Count > 0)
      {
        IWDirection dir = route.path[route.path.Count - 1].entry;
        fdc.ResetDirectionArrows();
        fdc.ShowDepotEntryDirection(dir);
      }
    }
    IWFuelStation iws = dest.Asset as IWFuelStation;
    if (iws != null)
    {
      IWFuelStationCell fsc = iws.GetComponentInParent<IWFuelStationCell>();
      if (fsc && route != null && route.path.Count > 0)
      {
        IWDirection dir = route.path[route.path.Count - 1].entry;
        fsc.ResetDirectionArrows();
        fsc.ShowFuelEntryDirection(dir);
      }
    }
  }

  protected void PrepareGameplay()
  {
    // Needs LocalTestVehicle still set, which the Update ordering guarantees.
    _spawnPoint = GetSpawnPoint(LocalTestVehicle);
  }

  protected virtual float GetLowQualityCameraFarClip()
  {
    return 125;
  }

  /// <summary>
  /// Applied at once only when the funds panel is already shown and no switch is running. Otherwise
  /// a switch to funds is queued that calls this again. The queued call runs while the switch is
  /// still marked current, so it is queued once more and applied on the next tick.
  /// </summary>
  public void UpdateFunds(int change)
  {
    if (_resourcesFunds && _currentResourceUpdate == null)
    {
      DoUpdateFunds(change);
    }
    else
    {
      UpdateResources(true, () => { UpdateFunds(change); });
    }
  }

  /// <summary>
  /// Adds the change to the profile and replays the label's scale tween.
  /// </summary>
  public void DoUpdateFunds(int change)
  {
    _local.Funds += change;
    _gmh.Funds.text = _local.Funds.ToString();
    TweenScale ts = _gmh.Funds.GetComponent<TweenScale>();
    ts.ResetToBeginning();
    ts.PlayForward();
  }

  void OnIWReady()
  {
    PrepareGameplay();
    if (_local.Traffic && !string.IsNullOrEmpty(TrafficLevel))
    {
      // Loaded additively; SceneManager_sceneLoaded then hands the traffic system its clear-road
      // callback.
      SceneManager.LoadSceneAsync(TrafficLevel, LoadSceneMode.Additive);
    }
    OverlayManager.Instance.SetText(string.Empty);
    // Continues the profile's day cycle from its saved start: TimeOfDay 0.75 with 600 real seconds
    // elapsed and DayLength 1200 gives 1.25, and only the fraction 0.25 is kept.
    float ctime = _local.TimeOfDay + (Time.realtimeSinceStartup - _local.TimeStart) / _local.DayLength;
    ctime -= Mathf.FloorToInt(ctime);
    IWClimate.Instance.CanRain = (_local.RainMode == 0);
    // DayNightType 0 runs the cycle at the profile's day length. Type 1 fixes time 0.5 and type 2
    // fixes 0.0. Any other value keeps the computed time with the long day length.
    IWClimate.Instance.DayLength = (_local.DayNightType == 0) ? _local.DayLength : 100001;
    if (_local.DayNightType == 0) IWClimate.Instance.SetTime(ctime);
    else if (_local.DayNightType == 1) IWClimate.Instance.SetTime(0.5f);
    else if (_local.DayNightType == 2) IWClimate.Instance.SetTime(0.0f);
    else IWClimate.Instance.SetTime(ctime);
    IWClimate.Instance.enabled = true;
    // The fade-in waits a second after readiness; the banner appears only after it.
    _fadeInTimer = vp_Timer.In(1.0f, () => { OverlayManager.Instance.DoFadeIn(OnInitialFadeIn); }, 1, 0.0f);
  }

  void OnInitialFadeIn()
  {
    if (_local.IsAds()) _local.Ads.ShowBanner(true);
  }

  public void OnExitButton()
  {
    ShowQuitConfirm();
  }

  /// <summary>
  /// Pauses the game with timeScale 0 and paused audio; OnQuit_No and StartExit undo both.
  /// </summary>
  protected void ShowQuitConfirm()
  {
    if (_local.IsAds()) _local.Ads.ShowBanner(false);
    _gmh.QuitConfirm.SetActive(true);
    Time.timeScale = 0.0f;
    AudioListener.pause = true;
  }
  
  public void OnQuit_Yes()
  {
    // The body is frozen so it cannot move during the fade, and the vehicle is saved as outside
    // the depot.
    _vim.GetComponent<Rigidbody>().isKinematic = true;
    GameData.GetVehicle(_local.VehicleID).InDepot = false;
    StartExit();
  }
	
  /// <summary>
  /// Shared exit path for quitting and entering the depot. It records stats, clears the pause the
  /// quit dialog set, and fades out before StartLevelLoad.
  /// </summary>
  private void StartExit()
  {
    if (_local.IsAds()) _local.Ads.ShowBanner(false);
    Stats.PlayTime = Mathf.RoundToInt(Time.time - _gameStartTime);
    Stats.Distance += _vim.TravelDistance;
    Stats.Fuel += _vim.GetFuelConsumed();
    _local.LoadAdOnLevelLoad = true;
    _gmh.QuitConfirm.SetActive(false);
    Time.timeScale = 1.0f;
    AudioListener.pause = false;
    OverlayManager.Instance.DoFadeOut(StartLevelLoad);
  }

  public void OnQuit_No()
  {
    if (_local.IsAds()) _local.Ads.ShowBanner(true);
    _gmh.QuitConfirm.SetActive(false);
    Time.timeScale = 1.0f;
    AudioListener.pause = false;
  }

  public void OnQuitApp()
  {
    // Unlike StartExit, this saves only camera and fuel before quitting the application.
    Debug.LogError("====OnQuitApp======");
    if (_local.IsAds()) _local.Ads.ShowBanner(false);
    _gmh.QuitConfirm.SetActive(false);
    if (_vim != null)
    {
      _local.DriveCam = _vim.ActiveCamera;
      GameData.GetVehicle(_local.VehicleID).Fuel = _vim.GetFuelLevel();
    }
    _local.Save(GameData);
    OverlayManager.Instance.DoCycle(() => { Application.Quit(); });
  }

  /// <summary>
  /// Writes the session back into GameData before loading the menu. Start reads the fire lists in
  /// the next session, and GetSpawnPoint and SpawnLocalVehicle read the vehicle fields.
  /// </summary>
  void StartLevelLoad()
  {
    if (_vim != null)
    {
      VehicleProperties vp = GameData.GetVehicle(_local.VehicleID);
      RaycastHit hit;
      // Vehicle state is kept only outside the depot and only when ground with the mask's layers
      // lies within 20 units below. Otherwise an empty state makes the next spawn use the spawn
      // point.
      if (!vp.InDepot && Physics.Raycast(_vim.transform.position, Vector3.down, out hit, 20.0f, 4096))
      {
        IWCell cell = hit.collider.GetComponentInParent<IWCell>();
        // Recentres the world on the cell under the vehicle before SerializeState, so the saved
        // state is taken after the shift.
        UpdateWorldOrigin(cell);
        vp.State = _vim.SerializeState();
        // When the saved spawn does not begin with the current cell key, it is replaced by the
        // bare key. ParseSpawn then uses the default entry side.
        if (cell != null && !string.IsNullOrEmpty(vp.SpawnCell) && !vp.SpawnCell.StartsWith(cell.GetKey()))
          vp.SpawnCell = cell.GetKey();
      }
      else vp.State = new Dictionary<string, object>();
      _local.DriveCam = _vim.ActiveCamera;
      vp.SetClimate(IWClimate.Instance.Snow, IWClimate.Instance.Outside);
      vp.WorldMap = _iw.MapName;
      vp.Fuel = _vim.GetFuelLevel();
      vp.Mileage += Stats.Distance;
      // Stats.Distance is divided by 1000 for the distance achievement; mileage gets the raw
      // value.
      AchievementManager.Instance.AddProgress("distance", Stats.Distance / 1000f);
      vp.Dirt = _vim.Dirt;
      vp.Water = _vim.Water;
      vp.Suppressant = _vim.Suppressant;
    }
    // Each fire's Serialize output is stored in the same list shape that Start reads back, under
    // "fires" and "exfires".
    var fodata = new Dictionary<string, object>();
    List<object> active = new List<object>();
    foreach (var f in _activefires.Values)
    {
      active.Add(f.Serialize());
    }
    fodata.Add("fires", active);
    active = new List<object>();
    foreach (var f in _exfires.Values)
    {
      active.Add(f.Serialize());
    }
    fodata.Add("exfires", active);
    GameData.FodData = fodata;
    _local.Save(GameData);
    Globals.NextLevelName = "menu";
    SceneManager.LoadScene("LevelLoader");
  }

  /// <summary>
  /// Depot vehicles always start at the profile's spawn. Others use their saved SpawnCell, and an
  /// empty one is replaced by the profile spawn and written back. Depot spawns return the depot
  /// cell's Spawn transform when that cell is a fire depot.
  /// </summary>
  protected override Transform GetSpawnPoint(int vehicleid)
  {
    Vector3 spawnpos = Vector3.zero;
    VehicleProperties veh = GameData.GetVehicle(vehicleid);
    string spawn;
    if (veh.InDepot) spawn = _local.Spawn;
    else spawn = veh.SpawnCell;
    if (string.IsNullOrEmpty(spawn)) { veh.SpawnCell = _local.Spawn; spawn = veh.SpawnCell; }
    string spawncell;
    IWDirection spawnentry;
    if (ParseSpawn(spawn, out spawncell, out spawnentry))
    {
      _activeCellEntry = spawnentry;
      spawnpos = IWManager.Instance.InitializeSpawn(spawncell, spawnentry);
    }
    else spawnpos = IWManager.Instance.InitializeSpawn("0_0", default(IWDirection));
    // A zero position is treated as no shift for the minimap.
    if (spawnpos != Vector3.zero) IWMinimap.Instance.SetMapShift(spawnpos);
    if (veh.InDepot)
    {
      IWFireDepotCell depotcell = _iw.Cells[spawncell].cell as IWFireDepotCell;
      if (depotcell) return depotcell.Spawn;
    }
    return IWManager.Instance.SpawnPoint;
  }

  /// <summary>
  /// Splits on spaces: the first part is the cell key and the second is matched by substring for a
  /// direction. "0_0 IWNorth" gives cell "0_0" and IWNorth. A missing or unknown direction keeps
  /// the default. Returns false only for null or empty input.
  /// </summary>
  protected bool ParseSpawn(string spawn, out string cell, out IWDirection entry)
  {
    cell = null;
    entry = default(IWDirection);
    if (!string.IsNullOrEmpty(spawn))
    {
      string[] spawnfrag = spawn.Split(' ');
      cell = spawnfrag[0];
      if (spawnfrag.Length > 1)
      {
        if (spawnfrag[1].IndexOf("East") >= 0) entry = IWDirection.IWEast;
        else if (spawnfrag[1].IndexOf("West") >= 0) entry = IWDirection.IWWest;
        else if (spawnfrag[1].IndexOf("North") >= 0) entry = IWDirection.IWNorth;
        else if (spawnfrag[1].IndexOf("South") >= 0) entry = IWDirection.IWSouth;
      }
      return true;
    }
    return false;
  }

  protected override void SpawnLocalVehicle(int vehicleID)
  {
    base.SpawnLocalVehicle(vehicleID);
    // Adds IWPlayer only when the vehicle lacks one, so a prefab that already has it is reused.
    IWPlayer player = NGUITools.AddMissingComponent<IWPlayer>(_localVehicle);
    _vim = _localVehicle.GetComponent<VehicleInputManager>();
    // Camera indices are zero-based; the label shows them from 1.
    GameMenuHelper.Instance.CameraName.text = string.Format("{0}", _local.DriveCam + 1);
    PlayerInput pinput = PlayerInput[(int)_local.InputMode];
    GearboxType gbtype = _local.Gearbox;
    if (!_local.RealGameplay) gbtype = TestGearbox;
    VehicleProperties vehprop = GameData.GetVehicle(vehicleID);
    // A depot start discards the saved physics state, so the vehicle starts fresh at the depot
    // spawn instead of where it was parked.
    if (vehprop.InDepot) vehprop.State = new Dictionary<string, object>();
    // State is restored before Initialize receives the properties and input.
    _vim.DeserializeState(vehprop.State);
    _vim.Initialize(vehprop, pinput, _local.DriveCam, (int)gbtype);
    _iw.InitializePlayer(player);
    _vim.Waypoint = player.Waypoint;
    // An empty water tank sends the player straight to the depot. Clearing the flag stops the
    // first cell change from showing the seeded fire's exit arrow.
    if (vehprop.Water == 0.0f)
    {
      OnNavigateToDepot();
      _spawnNavigate = false;
    }
    // ChangeHeadlights toggles, so at night this turns the lamps on from their initial state.
    if (IWClimate.Instance.Night) ChangeHeadlights();
  }

  /// <summary>
  /// Accepts only asset data whose custom "CargoCenter" list has more than three entries and a
  /// third entry equal to 1.
  /// </summary>
  bool FilterLightCargoCenters(object arg)
  {
    IWAssetData ad = arg as IWAssetData;
    if (ad != null)
    {
      IDictionary dict = ad.custom as IDictionary;
      if (dict != null && dict.Contains("CargoCenter"))
      {
        IList li = dict["CargoCenter"] as IList;
        if (li.Count > 3) return (Convert.ToInt32(li[2]) == 1);
      }
    }
    return false;
  }

  public void ChangeCamera()
  {
    if (_vim)
    {
      int cam = _vim.ChangeCamera();
      GameMenuHelper.Instance.CameraName.text = string.Format("{0}", cam + 1);
    }
  }

  public void UpdateUICamera()
  {
    GameMenuHelper.Instance.CameraName.text = string.Format("{0}", _vim.GetActiveCamera() + 1);
  }
  
  public void ChangeHeadlights()
  {
    if (_localVehicle)
    {
      // The beam button is visible only while the headlights are on.
      bool headlights = _vim.ChangeHeadlights();
      if (headlights)
      {
        GameMenuHelper.Instance.Headlights.defaultColor = Color.green;
        _gmh.HeadlightBeam.gameObject.SetActive(true);
      }
      else
      {
        GameMenuHelper.Instance.Headlights.defaultColor = Color.white;
        _gmh.HeadlightBeam.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Cycles the beam and labels the button by the result: index 0 gets one label and every other
  /// index the other.
  /// </summary>
  public void ChangeBeam()
  {
    if (!_vim) return;
    int beam = _vim.ChangeBeam();
    (_gmh.HeadlightBeam.GetComponent<WidgetHelper>().Widgets[0] as UILabel).text = (beam == 0) ? "低" : "高";
  }

  public void ShowDriverCamera(bool show)
  {
    GameMenuHelper.Instance.CameraName.cachedTransform.parent.parent.gameObject.SetActive(show);
  }

  public override TrafficWaypoint GetPlayerVehicleWaypoint()
  {
    if (_vim) return _vim.Waypoint;
    return null;
  }

  /// <summary>
  /// Defaults to the player's current cell; with no cell nothing changes. A non-zero shift clears
  /// traffic, moves the vehicle by the shift and resets its distance reference. The camera is moved
  /// only when it has no parent, because a parented camera moves with its parent. The minimap and
  /// vehicle are then told about the shift.
  /// </summary>
  void UpdateWorldOrigin(IWCell c = null)
  {
    if (c == null) c = IWPlayer.Instance.Cell;
    if (c == null) return;
    Vector3 shift = _iw.SetWorldOrigin(c.X, c.Y);
    if (shift != Vector3.zero)
    {
      TrafficSystem traffsys = TrafficSystem.Instance();
      if (traffsys != null) traffsys.Clear();
      Vector3 pos = _vim.transform.position;
      _vim.transform.position = pos + shift;
      _vim.ResetDistancePosition();
      if (MainCamera.transform.parent == null)
      {
        pos = MainCamera.transform.position;
        MainCamera.transform.position = pos + shift;
      }
      IWMinimap.Instance.SetMapShift(shift);
      _vim.OnMapShift(shift);
    }
  }

  private void NavigateToJobDestination(string destination)
  {
    // Expects "x_y": "12_7" gives x 12 and y 7. A string without an underscore makes Substring
    // throw.
    int idx = destination.IndexOf("_");
    int x = Convert.ToInt32(destination.Substring(0, idx));
    int y = Convert.ToInt32(destination.Substring(idx + 1));
    IWManager.IWRouteData rd = _iw.FindRouteToTarget(x, y, IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast,
      IWDestinationType.IWDestination3, IWPlayer.Instance.Cell);
    if (rd != null && rd.path.Count > 0)
    {
      _iw.HideDirectionArrows();
      ShowStartDirectionArrows(rd);
      SetTravelingDistance(rd.path.Count - 1);
      _spawnNavigate = false;
    }
  }

  /// <summary>
  /// A negative count hides the label. Otherwise the cell count is shown with the distance suffix
  /// and the scale tween replays.
  /// </summary>
  private void SetTravelingDistance(int cells)
  {
    if (cells >= 0)
    {
      _gmh.RouteDistance.text = cells + "千米";
      TweenScale ts = _gmh.RouteDistance.GetComponent<TweenScale>();
      if (ts != null)
      {
        ts.ResetToBeginning();
        ts.PlayForward();
      }
    }
    _gmh.RouteDistance.gameObject.SetActive(cells >= 0);
  }

  /// <summary>
  /// The funds flag is true for a paid refill and false for one earned by a rewarded video.
  /// </summary>
  public void BuyFuel(bool funds, int amount)
  {
    Dictionary<string, object> data = new Dictionary<string, object>();
    data.Add("id", _local.ActiveProfile.ID);
    data.Add("vehicleid", _local.VehicleID);
    data.Add("funds", funds);
    data.Add("amount", amount);
    Api.SendRequest("/buyfuel/", data, OnBuyFuelComplete);
  }

  private void OnBuyFuelComplete(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      // The server returns the new funds total, so the difference from the local value is applied.
      // The amount is divided by 1000 before it is added as fuel, so 25000 adds 25.
      int funds = SSTools.GetDictInt("funds", r.Dict);
      int amount = SSTools.GetDictInt("amount", r.Dict);
      UpdateFunds(funds - _local.Funds);
      _vim.AddFuel(amount / 1000.0f);
      AchievementManager.Instance.SetProgress("fuel", true);
      Notification.Add("燃料添加!", true);
    }
    else
    {
      if (r.Error == "errNoFunds") Notification.Add("没有足够的钱!", true);
      else HandleResponseError(r);
    }
  }

  private void HandleResponseError(APIResponse r)
  {
    // Session errors offer a restart that clears the token and leaves through OnQuit_Yes. "HTTP
    // Error" offers a retry that resends the same URL, data, callback and context. Any other error
    // text is shown as a notification.
    if (r.Error == "errNoProfile" || r.Error == "errNoProfileLoaded" || r.Error == "errToken")
      MessageManager.Instance.AddMessage("Your session has expired!\nLet's restart the game.", "Error", RestartGameCallback);
    else if (r.Error == "HTTP Error")
    {
      APIRequest req = r.Request;
      MessageManager.Instance.AddMessage("Please check your Internet connection!", "Error", () => _api.SendRequest(req.Url, req.Data, r.Callback, r.Context), "Retry");
    }
    else Notification.Add(r.Error, true);
  }

  private void RestartGameCallback()
  {
    _local.Token = string.Empty;
    OnQuit_Yes();
  }

  /// <summary>
  /// Updates each active fire's GPS route length before showing the list. The second argument is
  /// how many depot items became available since Start.
  /// </summary>
  private void OnOpenGPSBtn()
  {
    TrafficWaypoint from = IWPlayer.Instance.Waypoint;
    List<FireObjectData> firedata = new List<FireObjectData>();
    foreach (FireObjectData fod in _activefires.Values)
    {
      IWManager.IWRouteData rd = _iw.FindRouteToCell(fod.X, fod.Y, fod.AccessFrom, from, IWDestinationType.IWDestination1, false);
      if (rd != null && rd.path != null) fod.LastGPSDistance = rd.path.Count - 1;
      firedata.Add(fod);
    }
    _gmh.SimpleGPS.Show(firedata.ToArray(), GameData.AvailableItemCount(_local.Funds, _local.Fires) - _depotItems);
  }

  public void OnNavigateToFuel()
  {
    IWPlayer p = IWPlayer.Instance;
    // Asks for one route to the nearest fuel-station-type destination.
    IWManager.IWRouteData[] rd = _iw.FindDestinationRoute(p.Cell, p.Waypoint, IWDestinationType.IWDestination4, 1);
    if (rd != null && rd.Length > 0 && rd[0].path != null)
    {
      _spawnNavigate = false;
      _iw.SetRoute(rd[0]);
      ShowStartDirectionArrows(rd[0]);
      SetTravelingDistance(rd[0].path.Count - 1);
    }
    else Notification.Add("找不到去加油站的路!", true);
  }

  public void OnNavigateToFire(FireObjectData fod)
  {
    // Sets the targeted fire only when a route was found, which stops the idle GPS pulse.
    IWManager.IWRouteData rd = _iw.FindRouteToCell(fod.X, fod.Y, fod.AccessFrom, IWPlayer.Instance.Waypoint, IWDestinationType.IWDestination1, true);
    if (rd != null && rd.path != null)
    {
      _iw.HideDirectionArrows();
      ShowStartDirectionArrows(rd);
      SetTravelingDistance(rd.path.Count - 1);
      _activefod = fod;
    }
  }

  public void OnNavigateToDepot()
  {
    IWPlayer p = IWPlayer.Instance;
    _iw.HideDirectionArrows();
    IWManager.IWRouteData[] rd = _iw.FindDestinationRoute(p.Cell, p.Waypoint, IWDestinationType.IWDestination3, 1);
    if (rd != null && rd.Length > 0 && rd[0].path != null)
    {
      _spawnNavigate = false;
      _iw.SetRoute(rd[0]);
      ShowStartDirectionArrows(rd[0]);
      SetTravelingDistance(rd[0].path.Count - 1);
    }
    else Notification.Add("找不到通往消防站的路!", true);
  }

  /// <summary>
  /// In a fuel station or depot cell heading to that type of destination, a path of one cell means
  /// the target is this cell, so the entry arrow for the side the vehicle came in by is shown.
  /// Longer paths show the first exit. Any other cell shows a plain arrow from the entry side to
  /// the first exit.
  /// </summary>
  private void ShowStartDirectionArrows(IWManager.IWRouteData rd)
  {
    if (rd.path.Count == 0) return;
    IWCell curcell = IWPlayer.Instance.Cell;
    IWFuelStationCell fuelcell = curcell as IWFuelStationCell;
    IWDirection dir = rd.path[0].exit;
    if (fuelcell && rd.type == IWDestinationType.IWDestination4)
    {
      fuelcell.ResetDirectionArrows();
      if (rd.path.Count > 1) fuelcell.ShowFuelExitDirection(dir);
      else fuelcell.ShowFuelEntryDirection(_activeCellEntry);
    }
    else
    {
      IWFireDepotCell depot = curcell as IWFireDepotCell;
      if (depot && rd.type == IWDestinationType.IWDestination3)
      {
        depot.ResetDirectionArrows();
        if (rd.path.Count > 1) depot.ShowDepotExitDirection(dir);
        else depot.ShowDepotEntryDirection(_activeCellEntry);
      }
      else
      {
        curcell.ShowDirectionArrow(_activeCellEntry, dir);
      }
    }
  }

  private void OnMinimap()
  {
    // Ignored until the world is ready.
    if (!_iwready) return;
    IWMinimap m = IWMinimap.Instance;
    m.Show(!m.IsVisible());
    _gmh.MinimapBtn.defaultColor = (!m.IsVisible()) ? Color.white : Color.blue;
  }

  public void SuspendNPCs()
  {
    if (IWPlayer.Instance)
    {
      IWPlayer p = IWPlayer.Instance;
      if (p.Cell != null)
        p.Cell.SuspendNPCs();
    }
  }

  public void ResumeNPCs()
  {
    if (IWPlayer.Instance)
    {
      IWPlayer p = IWPlayer.Instance;
      if (p.Cell != null)
        p.Cell.ResumeNPCs();
    }
  }
  
  public override void OnFuelStation(bool entered)
  {
    // Vehicles without fuel tanks never get the fuel button.
    if (_localVehicle.GetComponent<Drivetrain>().fuelTanks.Length > 0) _gmh.FuelBtn.gameObject.SetActive(entered);
  }

  public override void OnTollGate(bool entered, IWTollGate tg)
  {
    _gmh.TollBtn.gameObject.SetActive(entered);
    // The gate is kept for the toll dialog and for the payment callbacks that open it.
    _iwTollGate = tg;
  }

  public void OnTollGateBtn()
  {
    Drivetrain dt = _localVehicle.GetComponent<Drivetrain>();
    // The vehicle must be at or below speed 1 before the toll dialog opens.
    if (dt.velo > 1.0f)
    {
      Notification.Add("你必须停下来!", true);
      return;
    }
    // Camera control is off while the dialog shows; every toll callback turns it back on.
    _vim.CameraScript.enabled = false;
    OverlayManager.Instance.DoCycle(() => { 
      UpdateWorldOrigin();
      _gmh.Toll.Show(_local.AdValue, _iwTollGate, _local.Ads.IsRewardedVideoReady(), OnBuyTollCallback, OnAdsTollCallback, OnCancelTollCallback);
    });
  }

  private void OnBuyTollCallback()
  {
    _vim.CameraScript.enabled = true;
    Dictionary<string, object> data = new Dictionary<string, object>();
    data.Add("id", _local.ActiveProfile.ID);
    data.Add("token", _local.Token);
    // The price is AdValue times the gate's multiplier, for example 50 * 3 = 150.
    data.Add("amount", _local.AdValue * _iwTollGate.PriceInAdValue);
    _api.SendRequest("/pay/", data, OnPayTollCompleted);
  }

  private void OnAdsTollCallback()
  {
    _vim.CameraScript.enabled = true;
    _local.Ads.ShowRewardedVideo(() => {
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("id", _local.ActiveProfile.ID);
      data.Add("token", _local.Token);
      data.Add("consume", true);
      // consume true marks the ad reward as spent on this service.
      _api.SendRequest("/ad/", data, OnAdTollCompleted);
    });
  }

  private void OnAdTollCompleted(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      // Each successful paid or ad call returns a new token, which replaces the stored one.
      _local.Token = SSTools.GetDictString("token", r.Dict);
      if (_iwTollGate)
      {
        _iwTollGate.Open();
        _gmh.TollBtn.gameObject.SetActive(false);
        // Passing a ferry gate marks the vehicle as holding a ticket.
        if (_iwTollGate.Ferry)
          ActivateFerry();
      }
    }
    else
    {
      HandleResponseError(r);
    }
  }

  private void OnCancelTollCallback()
  {
    _vim.CameraScript.enabled = true;
  }

  private void OnPayTollCompleted(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      _local.Token = SSTools.GetDictString("token", r.Dict);
      int funds = SSTools.GetDictInt("funds", r.Dict);
      UpdateFunds(funds - _local.Funds);
      if (_iwTollGate)
      {
        _iwTollGate.Open();
        _gmh.TollBtn.gameObject.SetActive(false);
        if (_iwTollGate.Ferry)
          ActivateFerry();
      }
    }
    else
    {
      if (r.Error == "errNoFunds") Notification.Add("没有足够的钱!", true);
      else HandleResponseError(r);
    }
  }

  private void ActivateFerry()
  {
    GameData.GetVehicle(_local.VehicleID).Ticket = true;
  }

  public void OnFuelStationBtn()
  {
    Drivetrain dt = _localVehicle.GetComponent<Drivetrain>();
    if (dt.velo > 1.0f)
    {
      Notification.Add("你必须停下来!", true);
      return;
    }
    // Arriving at a fuel station that was the route target clears the route and its arrows.
    if (_iw.RouteTarget != null && _iw.RouteTarget.type == IWDestinationType.IWDestination4)
    {
      _iw.ClearRoute();
      _iw.HideDirectionArrows();
    }
    if (dt.fuelTanks.Length > 0)
    {
      _vim.CameraScript.enabled = false;
      // Only the first fuel tank is offered to the purchase dialog.
      FuelTank ft = dt.fuelTanks[0];
      OverlayManager.Instance.DoCycle(() =>
      {
        UpdateWorldOrigin();
        _gmh.BuyFuel.Show(ft.tankCapacity, ft.currentFuel, _local.FuelPrice, _local.AdValue, _local.Ads.IsRewardedVideoReady(), OnBuyFuelCallback, OnAdsFuelCallback, OnCancelFuelCallback);
      });
    }
  }

  /// <summary>
  /// The argument is the fuel amount picked in the dialog, passed on as an int.
  /// </summary>
  private void OnBuyFuelCallback(object args)
  {
    _vim.CameraScript.enabled = true;
    BuyFuel(true, (int)args);
  }

  private void OnAdsFuelCallback(object args)
  {
    _vim.CameraScript.enabled = true;
    _local.Ads.ShowRewardedVideo(() => { BuyFuel(false, (int)args); });
  }

  private void OnCancelFuelCallback()
  {
    _vim.CameraScript.enabled = true;
  }

  /// <summary>
  /// The argument is the new cruise state; the button turns blue while it is on.
  /// </summary>
  void CruiseCallback(object arg)
  {
    bool cruise = (bool)arg;
    _gmh.CruiseControl.defaultColor = (!cruise) ? Color.white : Color.blue;
  }

  public void OnCruiseControl()
  {
    if (_localVehicle == null) return;
    _vim.SetCruiseControl(CruiseCallback);
  }

  public void OnHelp()
  {
    if (_local.IsAds()) _local.Ads.ShowBanner(false);
    OverlayManager.Instance.DoCycle(() =>
    {
      _gmh.QuitConfirm.SetActive(false);
      VehicleProperties vp = GameData.GetVehicle(_local.VehicleID);
      // The vehicle's state is kept only when ground with the mask's layers lies within 20 units
      // below. The origin is recentred first, before serializing.
      bool hit = Physics.Raycast(_vim.transform.position, Vector3.down, 20.0f, 4096);
      UpdateWorldOrigin();
      if (hit) vp.State = _vim.SerializeState();
      else vp.State = new Dictionary<string, object>();
      _gmh.Help.Show(_local.AdValue, _local.Ads.IsRewardedVideoReady(), OnHelpPay, OnHelpAd, OnHelpCancel);
    });
  }

  private void OnHelpPay()
  {
    _vim.CameraScript.enabled = true;
    Dictionary<string, object> data = new Dictionary<string, object>();
    data.Add("id", _local.ActiveProfile.ID);
    data.Add("token", _local.Token);
    data.Add("amount", _local.AdValue);
    _api.SendRequest("/pay/", data, OnHelpPayCompleted);
  }

  /// <summary>
  /// When the out-of-fuel message has not fired, help is for a stuck vehicle: it is moved back onto
  /// a road and given 20 fuel. Otherwise it is only refuelled and the check re-armed. OnQuit_No
  /// restores the banner, time scale and audio. The funds change goes in DoCycle's second action.
  /// </summary>
  private void OnHelpPayCompleted(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      _local.Token = SSTools.GetDictString("token", r.Dict);
      OverlayManager.Instance.DoCycle(() => {
        if (_checkFuel)
        {
          HelpResetVehicle();
          _vim.AddFuel(20);
        }
        else
        {
          _vim.AddFuel(20);
          _checkFuel = true;
        }
        OnQuit_No();
      }, () => {
        int funds = SSTools.GetDictInt("funds", r.Dict);
        UpdateFunds(funds - _local.Funds);
        if (_local.IsAds()) _local.Ads.ShowBanner(true);
      });
    }
    else
    {
      if (r.Error == "errNoFunds") Notification.Add("Not enough money!", true);
      else HandleResponseError(r);
    }
  }

  private void OnHelpAd()
  {
    _vim.CameraScript.enabled = true;
    _local.Ads.ShowRewardedVideo(() => {
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("id", _local.ActiveProfile.ID);
      data.Add("token", _local.Token);
      data.Add("consume", true);
      _api.SendRequest("/ad/", data, OnHelpAdCompleted);
    });
  }

  /// <summary>
  /// Same as the paid path, except that the refuel-only case recentres the origin and the funds
  /// stay unchanged.
  /// </summary>
  private void OnHelpAdCompleted(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      _local.Token = SSTools.GetDictString("token", r.Dict);
      OverlayManager.Instance.DoCycle(() =>
      {
        if (_checkFuel)
        {
          HelpResetVehicle();
          _vim.AddFuel(20);
        }
        else
        {
          UpdateWorldOrigin();
          _checkFuel = true;
          _vim.AddFuel(20);
        }
        OnQuit_No();
      }, () => {
        if (_local.IsAds()) _local.Ads.ShowBanner(true);
      });
    }
    else
    {
      HandleResponseError(r);
    }
  }

  private void OnHelpCancel()
  {
    _vim.CameraScript.enabled = true;
  }

  /// <summary>
  /// Clears traffic, then picks the current cell's entry road on the side the vehicle came in by,
  /// falling back to the first entry. Waypoints tagged NoTruckSpawn are followed through their
  /// first destination until an untagged one is found, and the vehicle is placed there.
  /// </summary>
  private void HelpResetVehicle()
  {
    TrafficSystem ts = TrafficSystem.Instance();
    if (ts) ts.Clear();
    IWCell curcell = IWPlayer.Instance.Cell;
    BetterList<IWRoadData> entries = new BetterList<IWRoadData>();
    BetterList<IWRoadData> exits = new BetterList<IWRoadData>();
    curcell.GetAllTrafficEntries(entries, exits);
    IWRoadData rdata = null;
    foreach (IWRoadData rd in entries)
    {
      if (rd.direction == _activeCellEntry)
      {
        rdata = rd;
        break;
      }
    }
    // Assumes the cell has at least one traffic entry.
    if (rdata == null) rdata = entries[0];
    // Stepping past NoTruckSpawn waypoints keeps the vehicle off points excluded for truck spawns.
    TrafficWaypoint wp = rdata.waypoint;
    while (wp.tag == "NoTruckSpawn") wp = wp.Destinations[0];
    ResetVehiclePosition(wp.Transf);
  }

  /// <summary>
  /// Copies the rotation, then raycasts 10 units down from the location and places the vehicle 0.8
  /// units above the hit. A temporary object carries the point and is destroyed at once.
  /// </summary>
  private void ResetVehiclePosition(Transform location)
  {
    _vim.transform.rotation = location.rotation;
    GameObject go = new GameObject("helpspawnpoint");
    RaycastHit hit;
    if (Physics.Raycast(location.position, Vector3.down, out hit, 10.0f, 4096))
    {
      go.transform.position = hit.point;
      go.transform.Translate(0.8f * Vector3.up);
    }
    _vim.transform.position = go.transform.position;
    GameObject.DestroyImmediate(go);
  }

  /// <summary>
  /// The argument is the funds change sent by the reward dialog. It restores driving, stops the
  /// fire fight and resumes traffic.
  /// </summary>
  private void OnRewardOk(object arg)
  {
    _vim.CameraScript.enabled = true;
    _vim.CameraScript.GetComponent<Camera>().enabled = true;
    _gmh.Fire.Hide();
    IWFire.current.StopFireFight();
    TrafficSystem ts = TrafficSystem.Instance();
    if (ts) ts.Resume();
    int funds = (int)arg;
    UpdateFunds(funds);
  }

  /// <summary>
  /// Plays a bonus video with consume false. When none is ready it only refreshes the dialog's ad
  /// state. The bonus value is AdValue * (1 + Bonus), rounded: 40 with 0.25 gives 50.
  /// </summary>
  private void OnRewardBonus()
  {
    if (_local.Ads.IsRewardedVideoReady())
    {
      _local.Ads.ShowRewardedVideo(() => {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("id", _local.ActiveProfile.ID);
        data.Add("token", _local.Token);
        data.Add("consume", false);
        _api.SendRequest("/ad/", data, OnRewardAdCompleted);
      });
    }
    else _gmh.Reward.UpdateAdStatus(_local.Ads.IsRewardedVideoReady(), Mathf.RoundToInt(_local.AdValue * (1.0f + _local.Bonus)), false);
  }

  private void OnRewardAdCompleted(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      _local.Token = SSTools.GetDictString("token", r.Dict);
      _gmh.Reward.UpdateAdStatus(_local.Ads.IsRewardedVideoReady(),
        Mathf.RoundToInt(_local.AdValue * (1.0f + _local.Bonus)), true);
    }
    else
    {
      HandleResponseError(r);
    }
  }

  public void ShowFireButton(bool show)
  {
    _gmh.FireBtn.gameObject.SetActive(show);
  }

  public void OnFireBtn()
  {
    // Firefighting needs the vehicle at or below speed 1, and the fire must still be active.
    Drivetrain dt = _localVehicle.GetComponent<Drivetrain>();
    if (dt.velo > 1.0f)
    {
      Notification.Add("你必须停下来!", true);
      return;
    }
    // BeginFireFight removes the fire from the active set, so OnFireUpdate cannot escalate or
    // retire it during the fight.
    if (!BeginFireFight(IWFire.current))
    {
      return;
    }
    if (IWFire.current.FOD == _activefod)
    {
      _iw.HideDirectionArrows();
    }
    // Taken before the fight so the reward can show the items unlocked by this fire.
    _fitems = GameData.AvailableItemCount(_local.Funds, _local.Fires);
    OverlayManager.Instance.DoCycle(() => {
      UpdateWorldOrigin();
      _gmh.FireBtn.gameObject.SetActive(false);
      IWFire iwf = IWFire.current;
      // The fight is timed from when the overlay cycle starts it.
      _fstart = SSTools.Seconds();
      iwf.StartFireFight(_vim, _gmh.Fire, FPSCharacter);
      PlayerInput[(int)_local.InputMode].gameObject.SetActive(false);
      IWMinimap.Instance.Show(false);
      _gmh.MinimapBtn.defaultColor = Color.white;
      ShowFireGameplayUI(false);
      _vim.CameraScript.enabled = false;
      _vim.CameraScript.GetComponent<Camera>().enabled = false;
      _gmh.Fire.Show(this.OnFireCompleted);
    });
  }

  /// <summary>
  /// Stores how long the fight took. An extinguished fire is reported to the server with the fire
  /// as context. A fire that was not put out goes back into the active set, and driving controls
  /// and the camera are restored.
  /// </summary>
  private void OnFireCompleted()
  {
    IWFire iwf = IWFire.current;
    FireObjectData fodata = GameData.GetFireObjectDataNum(iwf.Number);
    fodata.ExtinguishTime = SSTools.Seconds() - _fstart;
    _fstart = 0;
    if (iwf.Extinguished)
    {
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("id", _local.ActiveProfile.ID);
      data.Add("vid", _local.VehicleID);
      // Sent as seconds since the fire's FireTime stamp.
      data.Add("time", SSTools.Seconds() - fodata.FireTime);
      data.Add("nr", iwf.Number);
      _api.SendRequest("/fire/", data, OnFireResponse, iwf);
    }
    else
    {
      _activefires.Add(fodata.Number, fodata);
      PlayerInput[(int)_local.InputMode].gameObject.SetActive(true);
      ShowFireGameplayUI(true);
      _vim.CameraScript.enabled = true;
      _vim.CameraScript.GetComponent<Camera>().enabled = true;
      _gmh.Fire.Hide();
      IWFire.current.StopFireFight();
    }
  }

  private void OnFireResponse(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      IWFire iwf = r.Context as IWFire;
      // The server returns the vehicle's fire count, the profile total and the new funds total.
      GameData.GetVehicle(_local.VehicleID).Fires = SSTools.GetDictInt("fires", r.Dict);
      _local.Fires = SSTools.GetDictInt("total_fires", r.Dict);
      AchievementManager.Instance.SetProgress("fires", _local.Fires);
      int funds = SSTools.GetDictInt("funds", r.Dict);
      FireObjectData fod = GameData.GetFireObjectDataNum(iwf.Number);
      if (iwf.Extinguished)
      {
        // Putting out the targeted fire clears its route, arrows and distance label, which lets
        // the idle GPS pulse start again.
        if (iwf.FOD == _activefod)
        {
          _iw.ClearRoute();
          _iw.HideDirectionArrows();
          _gmh.RouteDistance.gameObject.SetActive(false);
          _activefod = null;
        }
        if (iwf.FireCat == FireCategory.eSimple) AchievementManager.Instance.AddProgress("cat1", 1);
        if (iwf.FireCat == FireCategory.eNormal) AchievementManager.Instance.AddProgress("cat2", 1);
        if (iwf.FireCat == FireCategory.eDifficult) AchievementManager.Instance.AddProgress("cat3", 1);
        iwf.EnableTrigger = false;
        // The fire keeps its final level and moves into the cooling set until ResetTime.
        fod.FireLod = IWFire.current.LodIdx;
        fod.FireTime = 0;
        fod.ResetTime = SSTools.Seconds() + ResetTime;
        _exfires.Add(iwf.Number, fod);
      }
      OverlayManager.Instance.DoCycle(() => {
        PlayerInput[(int)_local.InputMode].gameObject.SetActive(true);
        ShowFireGameplayUI(true);
        if (iwf.Extinguished)
        {
          // New items are counted at the server's new funds total minus the count taken when the
          // fight began.
          int items = GameData.AvailableItemCount(funds, _local.Fires) - _fitems;
          List<FireObjectData> fires = new List<FireObjectData>(_activefires.Values);
          // Picks a random still-active fire to suggest next; when none is left there is no next
          // fire and no route.
          FireObjectData newfod = fires.Count > 0 ? fires[UnityEngine.Random.Range(0, fires.Count)] : null;
          IWManager.IWRouteData rd = newfod == null ? null : _iw.FindRouteToCell(newfod.X, newfod.Y, newfod.AccessFrom, IWPlayer.Instance.Waypoint, IWDestinationType.IWDestination1, false);
          if (rd != null && rd.path != null) newfod.LastGPSDistance = rd.path.Count - 1;
          // The earned amount is the server total minus the local funds, which are still unchanged
          // here. OnRewardOk applies it through UpdateFunds.
          _gmh.Reward.Show(Mathf.RoundToInt(_local.AdValue * (1.0f + _local.Bonus)), _local.Ads.IsRewardedVideoReady(), funds - _local.Funds, items, Mathf.RoundToInt(fod.WaterUsed), newfod, OnRewardOk, OnRewardBonus);
        }
      });
    }
    else HandleResponseError(r);
  }
  
  /// <summary>
  /// Ignored before the world is ready. Fires in neither set keep their own initial state.
  /// </summary>
  public void OnFireAssetLoaded(IWFire f)
  {
    if (!_iwready) return;
    if (_activefires.ContainsKey(f.Number))
    {
      f.Initialize(_activefires[f.Number]);
    }
    else if (_exfires.ContainsKey(f.Number))
    {
      f.Initialize(_exfires[f.Number]);
    }
  }

  /// <summary>
  /// Reschedules itself first, so it keeps ticking every second even on the early return while the
  /// GPS screen is open.
  /// </summary>
  private void OnFireUpdate()
  {
    _fireUpdateTimer = vp_Timer.In(1.0f, OnFireUpdate, 1, 0.0f);
    if (_gmh.SimpleGPS.isActiveAndEnabled) return;
    int curtime = SSTools.Seconds();
    // Counts active fires per category slot. The refill below reads slots 1, 2 and 4 for simple,
    // normal and difficult fires.
    int[] num = new int[5] { 0, 0, 0, 0, 0 };
    BetterList<FireObjectData> rem = new BetterList<FireObjectData>();
    foreach (int fodnr in _activefires.Keys)
    {
      FireObjectData fod = _activefires[fodnr];
      if (fod != null)
      {
        // An overdue fire in a cell the player cannot see escalates one level, with a new timer of
        // 120 + 20*Category + 30*FireLod seconds (category 1 at level 2 gives 200). At MaxLod it
        // burns out into the cooling set, unless it is the targeted fire. Fires in visible cells
        // only wait.
        if (fod.FireTime < curtime)
        {
          if (!_iw.IsCellVisible(fod.Key))
          {
            if (fod.FireLod < fod.MaxLod)
            {
              fod.FireLod++;
              fod.FireTime = curtime + 120 + 20*fod.Category + fod.FireLod*30;
              num[fod.Category]++;
            }
            else if (_activefod != fod)
            {
              fod.FireTime = 0;
              fod.ResetTime = curtime + ResetTime;
              fod.FireLod = fod.MaxLod;
              rem.Add(fod);
            }
            else num[fod.Category]++;
          }
          else num[fod.Category]++;
        }
        else num[fod.Category]++;
      }
    }
    // Moved after the loop because a Dictionary cannot be changed while its keys are enumerated.
    for (int i = 0; i < rem.Count; i++)
    {
      _activefires.Remove(rem[i].Number);
      _exfires.Add(rem[i].Number, rem[i]);
    }
    rem.Clear();
    foreach (int fodnr in _exfires.Keys)
    {
      FireObjectData fod = _exfires[fodnr];
      // Reset fires leave the cooling set, so GetAvailableFireData can draw them again.
      if (fod.ResetTime < curtime) { fod.Reset(); rem.Add(fod); }
    }
    for (int i = 0; i < rem.Count; i++)
    {
      _exfires.Remove(rem[i].Number);
    }
    // Keeps four fires burning. It adds a simple fire if none is counted, then normal, then
    // difficult, and after that more normal ones. It stops early when no available fire is found.
    while (_activefires.Count < 4)
    {
      FireObjectData fod;
      if (num[1] == 0) { fod = GetAvailableFireData(FireCategory.eSimple); num[1]++; }
      else if (num[2] == 0) { fod = GetAvailableFireData(FireCategory.eNormal); num[2]++; }
      else if (num[4] == 0) { fod = GetAvailableFireData(FireCategory.eDifficult); num[4]++; }
      else { fod = GetAvailableFireData(FireCategory.eNormal); num[2]++; }
      if (fod == null) break;
      // Range's upper bound is exclusive for ints, so the +1 lets new fires start at any level up
      // to MaxLod. Category 2 at level 1 gets 300 + 60 + 30 = 390 seconds.
      fod.FireLod = UnityEngine.Random.Range(0, fod.MaxLod + 1);
      fod.FireTime = curtime + 60 * 5 + 30 * fod.Category + fod.FireLod * 30;
      _activefires.Add(fod.Number, fod);
    }
  }

  private FireObjectData GetAvailableFireData(FireCategory cat)
  {
    FireObjectData fod = null;
    int catct = 0;
    // Draws random fires of the category until one is available. The counter caps this at 100
    // draws; at the cap null is returned.
    do
    {
      catct++;
      if (catct > 100) return null;
      fod = GameData.GetFireObjectData(cat);
    } while (fod != null && !fod.IsAvailable());
    return fod;
  }

  /// <summary>
  /// Returns false for a fire not in the active set, which makes OnFireBtn abort.
  /// </summary>
  public bool BeginFireFight(IWFire f)
  {
    if (_activefires.ContainsKey(f.Number))
    {
      _activefires.Remove(f.Number);
      return true;
    }
    return false;
  }

  public void EndFireFight()
  {
  }

  /// <summary>
  /// Hides or shows the driving HUD around a fire fight. Showing restores the beam button only when
  /// headlamps are on and refreshes the water label. Hiding also hides the hydrant button.
  /// </summary>
  private void ShowFireGameplayUI(bool show)
  {
    _gmh.BeaconsBtn.gameObject.SetActive(show);
    _gmh.Headlights.gameObject.SetActive(show);
    _gmh.MinimapBtn.gameObject.SetActive(show);
    _gmh.ParkingBrakeParent.gameObject.SetActive(show);
    _gmh.ExitButton.gameObject.SetActive(show);
    _gmh.Wipers.gameObject.SetActive(show);
    _gmh.CruiseControl.gameObject.SetActive(show);
    _gmh.Speed.gameObject.SetActive(show);
    _gmh.GPS.gameObject.SetActive(show);
    _gmh.Fuel.transform.parent.gameObject.SetActive(show);
    _gmh.DriverCamera.gameObject.SetActive(show);
    _gmh.RouteDistance.gameObject.SetActive(show);
    if (show) {
      _gmh.HeadlightBeam.gameObject.SetActive(_vim.IsHeadlamps());
      UpdateWaterAmount(_vim.Water, _vim.WaterCapacity, false);
    }
    else
    {
      _gmh.HeadlightBeam.gameObject.SetActive(false);
      _gmh.HydrantBtn.gameObject.SetActive(false);
    }
  }
  
  /// <summary>
  /// Skips non-forced calls within a second of the last update or with unchanged water. The water
  /// value and time are recorded before the panel check. The value is written at once only when the
  /// water panel shows and no switch is running; otherwise a switch to water is queued.
  /// </summary>
  public void UpdateWaterAmount(float water, float capacity, bool force = false)
  {
    if (_waterUpdateTime > Time.time && !force) return;
    if (_prevWaterAmount == water && !force) return;
		_prevWaterAmount = water;
		_waterUpdateTime = Time.time + 1.0f;
		if (!_resourcesFunds && _currentResourceUpdate == null)
    {
      DoUpdateWater(water, capacity);
    }
    else
    {
      UpdateResources(false, () => { DoUpdateWater(water, capacity); });
    }
  }

  private void DoUpdateWater(float water, float capacity)
  {
    _gmh.WaterAmount.text = Mathf.RoundToInt(water).ToString();
    TweenScale ts = _gmh.WaterAmount.GetComponent<TweenScale>();
    if (ts)
    {
      ts.ResetToBeginning();
      ts.PlayForward();
    }
    UISlider slider = _gmh.WaterAmount.GetComponentInParent<UISlider>();
    // The slider shows the fill fraction: 300 of 1000 gives 0.3.
    if (slider) slider.value = water / capacity;
  }

	/// <summary>
	/// Queued work runs in order from TickResourceUpdates.
	/// </summary>
	void UpdateResources(bool funds, SSTools.Callback callback)
	{
		ResourceUpdateData rud = new ResourceUpdateData();
    rud.callback = callback;
    rud.funds = funds;
    _resourceUpdates.Add(rud);
	}

	/// <summary>
	/// When idle, it takes the oldest request. A request for the panel already shown runs its
	/// action at once. Otherwise the visible panel shrinks to 0.1 scale, and its finish handler
	/// swaps in and grows the other panel.
	/// </summary>
	void TickResourceUpdates()
	{
		if (_resourceUpdates.Count == 0)
		{
			return;
		}
    
		if (_currentResourceUpdate == null)
		{
			ResourceUpdateData rud = _resourceUpdates[0];
			_resourceUpdates.RemoveAt(0);
			if (rud.funds == _resourcesFunds)
			{
        rud.callback();
				return;
			}
			_currentResourceUpdate = rud;
			if (rud.funds)
			{
				_gmh.TWWater.to = new Vector3(0.1f, 0.1f, 0.1f);
				_gmh.TWWater.onFinished.Clear();
				_gmh.TWWater.onFinished.Add(new EventDelegate(ShowFundsResource));
				_gmh.TWWater.SetStartToCurrentValue();
				_gmh.TWWater.ResetToBeginning();
				_gmh.TWWater.PlayForward(); 
			}
			else
			{
				_gmh.TWFunds.to = new Vector3(0.1f, 0.1f, 0.1f);
				_gmh.TWFunds.onFinished.Clear();
				_gmh.TWFunds.onFinished.Add(new EventDelegate(ShowWaterResource));
				_gmh.TWFunds.SetStartToCurrentValue();
				_gmh.TWFunds.ResetToBeginning();
				_gmh.TWFunds.PlayForward(); 
			}
		}
	}
  
	/// <summary>
	/// Second half of a switch to funds. The water panel is hidden, the funds panel grows to full
	/// scale, and UpdateCurrentResource finishes the switch.
	/// </summary>
	void ShowFundsResource()
	{
		_gmh.TWWater.gameObject.SetActive(false);
		_gmh.TWFunds.gameObject.SetActive(true);
		_gmh.TWFunds.to = Vector3.one;
		_gmh.TWFunds.onFinished.Clear();
		_gmh.TWFunds.onFinished.Add(new EventDelegate(UpdateCurrentResource));
		_gmh.TWFunds.SetStartToCurrentValue();
		_gmh.TWFunds.ResetToBeginning();
		_gmh.TWFunds.PlayForward();
	}
  
	/// <summary>
	/// Second half of a switch to water, mirroring ShowFundsResource.
	/// </summary>
	void ShowWaterResource()
	{
		_gmh.TWFunds.gameObject.SetActive(false);
		_gmh.TWWater.gameObject.SetActive(true);
		_gmh.TWWater.to = Vector3.one;
		_gmh.TWWater.onFinished.Clear();
		_gmh.TWWater.onFinished.Add(new EventDelegate(UpdateCurrentResource));
		_gmh.TWWater.SetStartToCurrentValue();
		_gmh.TWWater.ResetToBeginning();
		_gmh.TWWater.PlayForward();
	}
  
	/// <summary>
	/// Records the new panel, runs the queued action, and only then clears the current switch.
	/// </summary>
	void UpdateCurrentResource()
	{
		_resourcesFunds = _currentResourceUpdate.funds;
		_currentResourceUpdate.callback();
		_currentResourceUpdate = null;
	}
  
  /// <summary>
  /// Every ten seconds it queues a switch to the other panel with an empty action, unless the fire
  /// screen is open.
  /// </summary>
  void OnResourceTimer()
  {
    _resourceTimer = vp_Timer.In(10.0f, OnResourceTimer, 1, 0.0f);
    if (_gmh.Fire.isActiveAndEnabled) return;
    UpdateResources(!_resourcesFunds, () => { return; });
  }

  public void OnWaterHydrant(bool entered)
  {
    _gmh.HydrantBtn.gameObject.SetActive(entered);
  }

  public void OnWaterHydrantBtn()
  {
    if (_vim.Velocity > 1.0f)
    {
      Notification.Add("慢下来!", true);
      return;
    }
    OverlayManager.Instance.DoCycle(() =>
    {
      _gmh.HydrantBtn.gameObject.SetActive(false);
      UpdateWorldOrigin();
    }, () => {
      // Refilling keeps the amount of suppressant and dilutes it. With 200 water at 0.5 and
      // capacity 1000, the amount is 100 and the new ratio is 0.1.
      float waterincl = _vim.Suppressant * _vim.Water;
      _vim.Water = _vim.WaterCapacity;
      _vim.Suppressant = waterincl / _vim.WaterCapacity;
      AchievementManager.Instance.SetProgress("hydrant", true);
      UpdateWaterAmount(_vim.Water, _vim.WaterCapacity, true);
    });
  }

  public void OnBeaconsBtn()
  {
    if (!_vim) return;
    AlarmBeacons beacons = _vim.Beacons;
    bool beaconsOn = !beacons.IsActive;
    beacons.Activate(beaconsOn);
    // UIButton.current is the button that raised the click, so its color shows the new beacon
    // state.
    UIButton b = UIButton.current;
    b.defaultColor = (!beaconsOn) ? Color.white : SSTools.darkgreen;
  }
  
  public void OnParkingBrake()
  {
    if (_vim != null)
    {
      bool hb = _vim.ToggleHandBrake();
      GameMenuHelper.Instance.ParkingBrake.GetComponentInChildren<UILabel>().color = !hb ? Color.white : Color.red;
    }
  }

  /// <summary>
  /// Called by the traffic system with a position. It asks to clear the road only while the beacons
  /// are on and the player is within 50 units: the squared distance is below 2500.
  /// </summary>
  public bool NeedFreeRoad(object args)
  {
    Vector3 pos = (Vector3)args;
    if (IWPlayer.Instance == null || !_vim.Beacons.IsActive) return false;
    float dist = (IWPlayer.Instance.Transf.position - pos).sqrMagnitude;
    return dist < 2500.0f;
  }

  public void OnCarwash(bool enable)
  {
    // Entering or leaving a car wash queues a switch to the funds panel.
    UpdateResources(true, () => { return; });
    _gmh.CarwashBtn.gameObject.SetActive(enable);
  }

  private void OnCarwashBtn()
  {
    OverlayManager.Instance.DoCycle(() =>
    {
      _gmh.CarwashBtn.gameObject.SetActive(false);
      UpdateWorldOrigin();
      _gmh.Carwash.Show(_local.AdValue, _local.Ads.IsRewardedVideoReady(), OnCarwashPay, OnCarwashAd, OnCarwashCancel);
    });
  }

  private void OnCarwashPay()
  {
    _vim.CameraScript.enabled = true;
    Dictionary<string, object> data = new Dictionary<string, object>();
    data.Add("id", _local.ActiveProfile.ID);
    data.Add("token", _local.Token);
    data.Add("amount", _local.AdValue);
    _api.SendRequest("/pay/", data, OnCarwashPayCompleted);
  }

  private void OnCarwashPayCompleted(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      _local.Token = SSTools.GetDictString("token", r.Dict);
      OverlayManager.Instance.DoCycle(() => {
        // Dirt is set to 1.0 on both the saved properties and the live vehicle, and the funds
        // change goes in DoCycle's second action.
        GameData.GetVehicle(_local.VehicleID).Dirt = 1.0f;
        _vim.Dirt = 1.0f;
      }, () => {
        int funds = SSTools.GetDictInt("funds", r.Dict);
        UpdateFunds(funds - _local.Funds);
        Notification.Add("你的车很干净!", true);
        AchievementManager.Instance.SetProgress("washed", true);
      });
    }
    else
    {
      if (r.Error == "errNoFunds")  Notification.Add("没有足够的钱!", true);
      else HandleResponseError(r);
    }
  }

  private void OnCarwashAd()
  {
    _vim.CameraScript.enabled = true;
    _local.Ads.ShowRewardedVideo(() => {
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("id", _local.ActiveProfile.ID);
      data.Add("token", _local.Token);
      data.Add("consume", true);
      _api.SendRequest("/ad/", data, OnCarwashAdCompleted);
    });
  }

  private void OnCarwashAdCompleted(APIResponse r)
  {
    if (r.IsResponseSuccess())
    {
      _local.Token = SSTools.GetDictString("token", r.Dict);
      OverlayManager.Instance.DoCycle(() => {
        GameData.GetVehicle(_local.VehicleID).Dirt = 1.0f;
        _vim.Dirt = 1.0f;
      }, () => {
        Notification.Add("你的车很干净!", true);
        AchievementManager.Instance.SetProgress("washed", true);
      });
    }
    else HandleResponseError(r);
  }

  private void OnCarwashCancel()
  {
    _vim.CameraScript.enabled = true;
  }

  public void EnterDepot(bool show)
  {
    _gmh.DepotBtn.gameObject.SetActive(show);
  }

  /// <summary>
  /// Like OnQuit_Yes, but the vehicle is saved as in the depot, so GetSpawnPoint uses the depot
  /// spawn next time.
  /// </summary>
  private void OnDepotBtn()
  {
    _vim.GetComponent<Rigidbody>().isKinematic = true;
    GameData.GetVehicle(_local.VehicleID).InDepot = true;
    StartExit();
  }

  void OnDestroy()
  {
    // Stops the three timers and clears the achievement callback.
    AchievementManager.Instance.UnlockCallback = null;
    if (_fireUpdateTimer != null) { _fireUpdateTimer.Cancel(); _fireUpdateTimer = null; }
    if (_resourceTimer != null) { _resourceTimer.Cancel(); _resourceTimer = null; }
    if (_enableAdsTimer != null) { _enableAdsTimer.Cancel(); _enableAdsTimer = null; }
  }
  
  public void OnWipersButton()
  {
    if (!_vim) return;
    // The wiper mode sets the color: 2 is blue, 1 dark green and anything else white.
    int wiper = _vim.OnWipers();
    UIButton b = UIButton.current;
    if (wiper == 2) b.defaultColor = Color.blue;
    else if (wiper == 1) b.defaultColor = SSTools.darkgreen;
    else b.defaultColor = Color.white;
  }

  public void OnStartRain()
  {
    if (!_vim) return;
    IWClimate.Instance.SwitchRain();
  }

  void OnRainStateChanged(object arg)
  {
    if (_vim == null) return;
    // The climate sends an object array of rain on or off and whether it is active. Rain that is
    // not active starts paused.
    object[] oa = (object[])arg;
    bool rain = (bool)oa[0];
    bool active = (bool)oa[1];
    if (rain)
    {
      _vim.StartRain(true);
      if (!active) _vim.PauseRain();
      else _vim.ResumeRain();
    }
    else
    {
      _vim.StartRain(false);
    }
  }

  /// <summary>
  /// Controls hidden for seat adjustment; holds only those that were visible, so restoring shows
  /// nothing that was already hidden.
  /// </summary>
  private Dictionary<GameObject, bool> _uistate = new Dictionary<GameObject, bool>();

  private void DisableUIState(GameObject go)
  {
    if (go.activeSelf)
    {
      go.SetActive(false);
      _uistate.Add(go, true);
    }
  }

  public void OnAdjustSeat()
  {
    // Closes the quit dialog and clears its pause before the adjustment view opens.
    PlayerInput[(int)_local.InputMode].gameObject.SetActive(false);
    _gmh.QuitConfirm.SetActive(false);
    Time.timeScale = 1.0f;
    AudioListener.pause = false;
    // Cleared first, because Add throws on a key that is already present.
    _uistate.Clear();
    if (_local.IsAds()) _local.Ads.ShowBanner(false);
    DisableUIState(_gmh.ExitButton.gameObject);
    DisableUIState(_gmh.DriverCamera.gameObject);
    DisableUIState(_gmh.FuelBtn.gameObject);
    DisableUIState(_gmh.TollBtn.gameObject);
    DisableUIState(_gmh.GPS.gameObject);
    DisableUIState(_gmh.CruiseControl.gameObject);
    DisableUIState(_gmh.Wipers.gameObject);
    DisableUIState(_gmh.Headlights.gameObject);
    DisableUIState(_gmh.HeadlightBeam.gameObject);
    DisableUIState(_gmh.ParkingBrakeParent.gameObject);
    DisableUIState(_gmh.Speed.gameObject);
    DisableUIState(_gmh.MinimapBtn.gameObject);
    DisableUIState(_gmh.RouteDistance.gameObject);
    DisableUIState(_gmh.BeaconsBtn.gameObject);
    IWMinimap m = IWMinimap.Instance;
    if (m != null && m.IsVisible())
    {
      m.Show(false);
      _gmh.MinimapBtn.defaultColor = (!m.IsVisible()) ? Color.white : Color.blue;
    }
    _gmh.AdjustSeat.Show(_vim, OnAdjustSeatCompleted);
  }

  private void OnAdjustSeatCompleted()
  {
    PlayerInput[(int)_local.InputMode].gameObject.SetActive(true);
    foreach (GameObject go in _uistate.Keys) go.SetActive(true);
    _uistate.Clear();
    if (_local.IsAds()) _local.Ads.ShowBanner(true);
  }

  void OnApplicationPause(bool pauseStatus)
  {
    if (pauseStatus)
    {
      // Backgrounding without a visible ad opens the pause dialog and saves the vehicle's state,
      // climate and map. Unlike StartLevelLoad there is no depot check here. The ad handler is
      // told in either case.
      if (!_local.Ads.IsAdVisible())
      {
        OnExitButton();
        if (_vim)
        {
          VehicleProperties vp = GameData.GetVehicle(_local.VehicleID);
          RaycastHit hit;
          if (Physics.Raycast(_vim.transform.position, Vector3.down, out hit, 20.0f, 4096))
          {
            IWCell cell = hit.collider.GetComponentInParent<IWCell>();
            UpdateWorldOrigin(cell);
            vp.State = _vim.SerializeState();
            if (cell != null && !string.IsNullOrEmpty(vp.SpawnCell) && !vp.SpawnCell.StartsWith(cell.GetKey()))
              vp.SpawnCell = cell.GetKey();
          }
          else vp.State = new Dictionary<string, object>();
          vp.SetClimate(IWClimate.Instance.Snow, IWClimate.Instance.Outside);
          vp.WorldMap = _iw.MapName;
          _local.Save(GameData);
        }
      }
      _local.Ads.OnPause(pauseStatus);
    }
  }

  void OnAchievementUnlocked(object arg)
  {
    // Hides the banner for 15 seconds after an unlock. A new unlock restarts the countdown.
    if (_local.IsAds())
    {
      _local.Ads.ShowBanner(false);
      if (_enableAdsTimer != null) _enableAdsTimer.Cancel();
      _enableAdsTimer = vp_Timer.In(15.0f, EnableAds, 1, 0.0f);
    }
  }

  private void EnableAds()
  {
    if (_local.IsAds()) _local.Ads.ShowBanner(true);
  }
}
