/*
 * Shows an upgrade's name, an effect summary measured against the given vehicle, and its
 * prerequisite on three labels, or clears them.
 */
using UnityEngine;
using Ralrevia;

public class LCDUpgrade : MonoBehaviour  {
    public UILabel Property1;
    public UILabel Property2;
    public UILabel Property3;

    public void Set(UpgradeProperties p, VehicleProperties vp) {           
	  if (p) {
		Property1.text =  p.Name;
		Property2.text = GetDescription(p, vp);
		if (p.DependsOn != null) {
		  Property3.text = "需要'" + p.DependsOn.Name + "'";
		} else {
		  Property3.text = string.Empty;            
		}
	  }
	  else {
		Property1.text = string.Empty;
		Property2.text = string.Empty;
		Property3.text = string.Empty;
	  }
    }

    /// <summary>
    /// Builds the summary from whichever engine, gearbox and fuel tank parts are set, inserting ",
    /// " only when text is already present.
    /// </summary>
    string GetDescription(UpgradeProperties p, VehicleProperties vp) {
	  string desc = string.Empty;

	  if (p.Engine != null) {
		if (p.Engine.TorqueCurve != null) {
		  int peakPower;
		  int rpm;
		  EngineData.GetMaxPower(p.Engine.TorqueCurve, out peakPower, out rpm);

		  // Only a positive peak gets a plus; a negative value already prints its own minus.
		  if (peakPower > 0)
			desc += "+";

		  desc += peakPower.ToString() + " HP";
		  desc += " @" + rpm.ToString() + "RPM";
		}


		if (p.Engine.FuelConsumption != 0f) {
		  if (desc.Length > 0)
			desc += ", ";

		  if (p.Engine.FuelConsumption > 0f)
			desc += "+";
		  else
			desc += "-";


		  // The change is a percentage of the vehicle's own consumption: -0.5 against 2.0 gives
		  // -25 and shows as -25%.
		  desc += Mathf.Abs(Mathf.RoundToInt(p.Engine.FuelConsumption * 100 / vp.Engine.FuelConsumption)).ToString()  + "% 燃料消耗";
		}
	  }

	  if (p.Gearbox != null) {
		if (p.Gearbox.Gears.Length > 2) {
		  if (desc.Length > 0)
			desc += ", ";
		  // Shows two fewer than the Gears entries, so 7 gives 5; final drive and shift time are
		  // added whenever a gearbox is set.
		  desc += (p.Gearbox.Gears.Length - 2).ToString() + " 齿轮";
		}

		if (desc.Length > 0)
		  desc += ", ";
		desc += p.Gearbox.FinalDrive.ToString() + " 高速档" + ", " + p.Gearbox.ShiftTime.ToString() + " 换挡时间";
	  }

	  if (p.FuelTank != 0f) {
		if (desc.Length > 0)
		  desc += ", ";
		desc += "+" + p.FuelTank.ToString() + "升";		
	  }
	  
	  return desc;
    }
}
