/*
 * Holds a car's steer, gear, motor and brake inputs plus brake and steer limits.
 */
using UnityEngine;

public class CarController
{
	public float steerInput;
	public int gearInput;
	public float motorInput;
	public float brakeInput;

	public float brakeMax;
	public float steerMax;
}
