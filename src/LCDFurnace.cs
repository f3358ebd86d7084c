/*
 * Fills three labels with a depot mod's name, burn speed bonus and prerequisite, or clears them
 * when no mod is given.
 */
using UnityEngine;
using Ralrevia;

public class LCDFurnace : MonoBehaviour {
    public UILabel Property1;
    public UILabel Property2;
    public UILabel Property3;

    public void SetDepotMod(DepotProperties p) {           
	  if (p) {
		Property1.text =  p.Name;
		// BurnModifier is a fraction: 0.25 shows as +25.
		Property2.text = "+" + (p.BurnModifier * 100f).ToString() + "% 燃烧速度";
		if (p.DependsOn) {
		  Property3.text = "需要: " + p.DependsOn.Name;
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
}
