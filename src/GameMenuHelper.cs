/*
 * Holds references to the in-game menu widgets assigned in the inspector and exposes the last
 * awakened instance through a static property.
 */
using UnityEngine;

public class GameMenuHelper: MonoBehaviour {
    public UIWidget UIBase;
    public UIButton ExitButton;
    public UIButton QuitYes;
    public UIButton QuitNo;
    public UIButton HelpButton;
    public UIButton DriverCamera;
    public UIButton DevCompleteMission;
    public GameObject QuitConfirm;
    public UILabel CameraName;
    public UIButton Headlights;
    public UIButton GPS;
    public UIButton MinimapBtn;
    public UILabel Debug;
    public UILabel RouteDistance;
    public UILabel Funds;
    public UISprite Fuel;
    public UIButton FuelBtn;
    public BuyFuelUI BuyFuel;
    public HelpUI Help;
    public RewardUI Reward;
    public GameObject Network;
    public UIButton CruiseControl;
    public UIButton Wipers;
    public UIButton HeadlightBeam;
    public UIButton TollBtn;
    public TollUI Toll;
    public UILabel Speed;
    public UIButton CarwashBtn;
    public CarwashUI Carwash;
    public UILabel WaterAmount;
    public SimpleGPSUI SimpleGPS;
    public UIButton FireBtn;
    public FireUI Fire;
    public UIButton HydrantBtn;
    public UIButton BeaconsBtn;
    public UIButton DepotBtn;
    public TweenScale TWFunds;
    public TweenScale TWWater;
    public GameObject ParkingBrakeParent;
    public UIButton ParkingBrake;
    public UIButton AdjustSeatBtn;
    public AdjustSeatUI AdjustSeat;

    void Awake() {
        // Empties the click lists of the exit, quit-confirm, driver-camera and dev-complete
        // buttons, so only handlers added after this Awake stay on them.
        ExitButton.onClick.Clear();
        QuitNo.onClick.Clear();
        QuitYes.onClick.Clear();
        DriverCamera.onClick.Clear();
        DevCompleteMission.onClick.Clear();
        _instance = this;
    }

    static GameMenuHelper _instance;

    /// <summary>
    /// Null until some instance has run Awake.
    /// </summary>
    public static GameMenuHelper Instance {
        get {
            return _instance;
        }
    }
}
