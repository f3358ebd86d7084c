/*
 * Toggles three light objects so one, none or any chosen mix of red, yellow and green shows; each
 * setter writes all three lights, so no earlier state carries over.
 */
using UnityEngine;

public class TrafficLight : MonoBehaviour 
{
	public GameObject GreenLight;
	public GameObject YellowLight;
	public GameObject RedLight;

	public void SetGreen()
	{
		GreenLight.SetActive(true);
		RedLight.SetActive(false);
		YellowLight.SetActive(false);
	}

	public void SetRed()
	{
		GreenLight.SetActive(false);
		RedLight.SetActive(true);
		YellowLight.SetActive(false);
	}


	public void SetYellow()
	{
		GreenLight.SetActive(false);
		RedLight.SetActive(false);
		YellowLight.SetActive(true);
	}
	
	public void TurnOffLights()
	{
		GreenLight.SetActive(false);
		RedLight.SetActive(false);
		YellowLight.SetActive(false);
	}
	
	/// <summary>
	/// Allows any combination, such as red and yellow together.
	/// </summary>
	public void SetLights(bool red, bool yellow, bool green)
	{
		GreenLight.SetActive(green);
		RedLight.SetActive(red);
		YellowLight.SetActive(yellow);
	}
}
