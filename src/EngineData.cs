using System;
using UnityEngine;

namespace Ralrevia
{
	/// <summary>One point of a torque curve: torque in Nm at an engine speed in RPM.</summary>
	[Serializable]
	public class TorqueCurveData
	{
		public float RPM;
		public float Torque;

		public TorqueCurveData(float rpm, float torque)
		{
			RPM = rpm;
			Torque = torque;
		}
	}

	/// <summary>
	/// An engine, or what an upgrade adds to one: its torque curve and its fuel consumption in litres
	/// per hour at full load.
	/// </summary>
	[CreateAssetMenu()]
	public class EngineData : ScriptableObject
	{
		public TorqueCurveData[] TorqueCurve;
		public float FuelConsumption;

		/// <summary>Peak power in horsepower (Nm times RPM over 7121) and the RPM it is reached at.</summary>
		public static void GetMaxPower(TorqueCurveData[] curve, out int power, out int rpm)
		{
			float best = 0f;
			float bestRpm = 0f;
			foreach (TorqueCurveData p in curve)
			{
				float hp = p.Torque * p.RPM / 7121f;
				if (Mathf.Abs(hp) > Mathf.Abs(best))
				{
					best = hp;
					bestRpm = p.RPM;
				}
			}
			power = Mathf.RoundToInt(best);
			rpm = Mathf.RoundToInt(bestRpm);
		}

		/// <summary>Peak torque in Nm and the RPM it is reached at.</summary>
		public static void GetMaxTorque(TorqueCurveData[] curve, out int torque, out int rpm)
		{
			float best = 0f;
			float bestRpm = 0f;
			foreach (TorqueCurveData p in curve)
			{
				if (Mathf.Abs(p.Torque) > Mathf.Abs(best))
				{
					best = p.Torque;
					bestRpm = p.RPM;
				}
			}
			torque = Mathf.RoundToInt(best);
			rpm = Mathf.RoundToInt(bestRpm);
		}
	}
}
