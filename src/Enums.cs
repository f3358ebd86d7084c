/// <summary>Accessory slots of a vehicle; VehicleProperties.Accessories is indexed by these.</summary>
public enum AccessoryType { eMisc, eBeacons, eExhaust, eBullbar, eSunshade }

/// <summary>Gearbox chosen in the options; the toggles are indexed by these, eNone means not chosen yet.</summary>
public enum GearboxType { eAutomatic, eManual, eNone }

/// <summary>Driving controls; IWGameManager.PlayerInput is indexed by these.</summary>
public enum InputMode { eButtons, eTilt, eGamepad }

public enum Quality { eLow, eHigh }

/// <summary>Fire categories, with the values that FESData.json gives them.</summary>
public enum FireCategory { eSimple = 1, eNormal = 2, eDifficult = 4 }
