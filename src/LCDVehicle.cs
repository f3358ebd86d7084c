/*
 * Fills the garage display with a vehicle's name, peak power, peak torque, gear count, fires, pump
 * power and mileage, or with placeholders when either argument is missing.
 */
using UnityEngine;
using Ralrevia;

public class LCDVehicle : MonoBehaviour {
  public UILabel VehicleName;
  public UILabel EnginePower;
  public UILabel Property1;
  public UILabel Property2;
  public UILabel Property3;
  public UILabel Property4;
  public UILabel Mileage;

  public void SetVehicle(VehicleProperties vp, Drivetrain drive) {
    if (vp && drive) {                
      int power , rpm;
      TorqueCurveData[] td = vp.GetTorqueCurve();
      EngineData.GetMaxPower(td, out power, out rpm);

      VehicleName.text =  vp.Name;      
      EnginePower.text = power + "耐久度";

      // power and rpm are reused here and now hold the peak torque.
      EngineData.GetMaxTorque(td, out power, out rpm);
      Property1.text = power + "扭矩";
      // Shows two fewer than the drivetrain's gear ratios.
      Property2.text = (drive.gearRatios.Length - 2).ToString() + " 齿轮";
      // Exactly one fire takes the singular word.
      Property3.text = vp.Fires.ToString() + (vp.Fires != 1 ?  " 火灾" : " 火");
      Property4.text = vp.GetPumpPower()+ " 升/秒";
      Mileage.text =  (vp.Mileage / 1000).ToString()+ " 千米";
    }
    else {
      VehicleName.text = "-";
      EnginePower.text = "-hp";
      Property1.text = string.Empty;
      Property2.text = string.Empty;
      Property3.text = string.Empty;
      Mileage.text = "-km";
    }
  }
}
