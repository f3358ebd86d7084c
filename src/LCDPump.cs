/*
 * Fills three labels with a pump's name, LPS bonus and required prerequisite, clearing all three
 * when no pump is given.
 */
using UnityEngine;
using Ralrevia;

public class LCDPump : MonoBehaviour {
    public UILabel Property1;
    public UILabel Property2;
    public UILabel Property3;
	
    public void SetPump(PumpProperties p) {	
      if (p) {
	    Property1.text =  p.Name;
	    Property2.text = "+" +  p.LPS.ToString() + " 液化石油气";
	    // The prerequisite line stays empty for a pump without one.
	    if (p.DependsOn != null) {
		  Property3.text = "需要'" + p.DependsOn.Name + "'";
	    } else {
		  Property3.text = string.Empty;
	    }			
      }
      else {
        Property1.text =  string.Empty;
	    Property2.text = string.Empty;
	    Property3.text = string.Empty;
      }
    }
}
