/*
 * Base scene manager that keeps a static instance and finds or creates the persistent game data
 * object on first use. It also drops quality to low when the frame rate stays under 20 for more
 * than three seconds. Static helpers cover bit rotation and walking transform hierarchies, and
 * subclasses can override Awake, Start, Update, OnAutoLowQuality and EnableCharacter.
 */
using System;
using UnityEngine;

public class GameManager : MonoBehaviour {
    public GameObject GameDataPrefab;
    PerformanceStats _stats;
    protected GameObject _localPlayer;
    protected int _lastReceiveTime;
    protected string _onscreenText;
    protected vp_Timer _onscreenTextTimer;

    protected LocalPlayer _local;

    /// <summary>
    /// Set in Awake, so it is null before any manager has awoken, and the last one to awake
    /// replaces it.
    /// </summary>
    public static GameManager Instance() {
        return _instance;
    }

    GameDataProperties _gamedata;
    
    private static GameManager _instance;

    protected GamepadPlayerInput _gamepadInput;

    public bool IsGamepad(){
        return _gamepadInput != null;
    }

    public PerformanceStats PerfStats {
        get {return _stats;}
    }

    public GameObject LocalPlayer {
        get {
            return _localPlayer;
        }
    }

    public LocalPlayer Local {
        get {return _local;}
    }

    public GameDataProperties GameData {
        get {
            if (_gamedata == null) {
                
                // Looks up an object named "_GameData_" first and only instantiates GameDataPrefab
                // under that name when none exists, so later lookups and scenes share one data
                // object.
                GameObject datago = GameObject.Find("_GameData_");
                if (datago == null) {
                    datago = Instantiate(GameDataPrefab);
                    datago.name = "_GameData_";
                }
                _gamedata = datago.GetComponent<GameDataProperties>();
            }
            return _gamedata;
        }
    }

    protected virtual void Awake(){
        // global:: is needed because this class's LocalPlayer property hides the type name.
        _local = global::LocalPlayer.Instance();
        _instance = this;
        Application.runInBackground = false;
    }

    #region Top-level Properties

    /// <summary>
    /// C# masks a uint shift count to five bits, so a count of 0 returns value unchanged; for
    /// example RotateLeft(0x80000001, 1) gives 0x00000003.
    /// </summary>
    public static UInt32 RotateLeft(UInt32 value, int count) {
        return (value << count) | (value >> (32 - count));
    }

    public static UInt32 RotateRight(UInt32 value, int count) {
        return (value >> count) | (value << (32 - count));
    }

    #endregion

    #region Unity Methods

    protected bool _autoLowQuality;
    protected float _lowPerfStartTime;

    void OnDestroy(){
        if (_onscreenTextTimer){
            _onscreenTextTimer.Cancel();
            _onscreenTextTimer = null;
        }
    }

    protected virtual void Start(){
        _stats = GetComponent<PerformanceStats>();
    }

    protected virtual void Update(){
        // Runs only while quality is high and no downgrade has happened; once _autoLowQuality is
        // set, nothing here clears it.
        if (!_autoLowQuality && _local.GameQuality == Quality.eHigh){
            if (PerfStats.FPS > 0 && PerfStats.FPS < 20) {
                // The first slow frame records a start time, and a slow frame more than 3 seconds
                // later triggers the downgrade; any frame at 20 FPS or above, or at 0, resets the
                // timer.
                if (_lowPerfStartTime > 0) {
                    if (Time.time - _lowPerfStartTime > 3) {
                        _autoLowQuality = true;
                        OnAutoLowQuality();
                    }
                } else {
                    _lowPerfStartTime = Time.time;
                }
            } else {
                _lowPerfStartTime = 0;
            }
        }
    }

    public virtual void OnAutoLowQuality(){
        _local.GameQuality = Quality.eLow;
        // Switches to the first entry in the project's quality list; passing true applies
        // expensive changes such as anti-aliasing at once.
        QualitySettings.SetQualityLevel(0, true);
    }

    #endregion

    public GameObject GetLocalSpawnPoint(){
        return null;
    }

    void OnApplicationQuit() {
    }

    /// <summary>
    /// Depth-first: each child is compared before its own children are searched, and the parent
    /// itself is never compared.
    /// </summary>
    public static Transform FindChildTransform(string name, Transform parent) {
        for (int i = 0; i < parent.childCount; i++) {
            Transform tf = parent.GetChild(i);
            if (tf.name == name) {
                return tf;
            }
            if (tf.childCount > 0) {
                Transform sub = FindChildTransform(name, tf);
                if (sub != null) {
                    return sub;
                }
            }
        }
        return null;
    }

    public void ShowOnScreenText(string text, float timeout) {
        Debug.Log("TODO: ShowOnScreenText " + text);
    }

    public static Transform GetRootTransform(Transform tf) {
        while (tf.parent != null) {
            tf = tf.parent;
        }
        return tf;
    }

    /// <summary>
    /// True when transf is tf itself or any ancestor of it.
    /// </summary>
    public static bool IsParentTransform(Transform tf, Transform transf) {
        if (tf == transf) {
            return true;
        }
        while (tf.parent != null) {
            tf = tf.parent;
            if (tf == transf) {
                return true;
            }
        } 
        return false;
    }

    public virtual void EnableCharacter(bool enable, bool input=false){

    }
}
