/*
 * Flashes a blue and a red beacon against each other while active. Initialize sets the base
 * intensity and switches both lights off, and Activate turns flashing on or off. When switched
 * off, Activate restores every material and light to the base value. Update ramps one shared value
 * between base and base+1, and blue follows that value while red follows one minus it.
 */
using UnityEngine;

public class AlarmBeacons : MonoBehaviour
{
    public Material BlueBeacon;
    public Material RedBeacon;
    public Light BlueLight;
    public Light RedLight;
    /// <summary>
    /// Base value and lower bound of the ramp, copied from InitialIntensity by Initialize.
    /// </summary>
    float _startValue;
    public float InitialIntensity = 0.01f;
    float _intensityValue;
    /// <summary>
    /// Starts false, so the first active Update sees the value already at base, flips to the rising
    /// phase and waits 0.2 s.
    /// </summary>
    bool _onphase;
    bool _active;
    float _phaseTime;
    public bool IsActive { get { return _active; } }

    public void Initialize()
    {
        _startValue = InitialIntensity;
        _intensityValue = InitialIntensity;

        if (BlueBeacon) BlueBeacon.SetFloat("_Intensity", _startValue);
        if (RedBeacon) RedBeacon.SetFloat("_Intensity", _startValue);

        if (BlueLight)
        {
            BlueLight.intensity = _startValue;
            BlueLight.enabled = false;
        }

        if (RedLight)
        {
            RedLight.intensity = _startValue;
            RedLight.enabled = false;
        }
    }

    /// <summary>
    /// Passing true removes layer 11 from both lights' culling masks, and false adds it back.
    /// </summary>
    public void SetFirstPersonCamera(bool set)
    {
        if (BlueLight)
        {
            if (!set) BlueLight.cullingMask |= (1 << 11);
            else BlueLight.cullingMask &= ~(1 << 11);
        }

        if (RedLight)
        {
            if (!set) RedLight.cullingMask |= (1 << 11);
            else RedLight.cullingMask &= ~(1 << 11);
        }
    }

    private void Update()
    {
        if (!_active) return;
        if (_onphase)
        {
            // Each ramp waits for _phaseTime to pass, which gives a 0.2 s hold at each end.
            if (_phaseTime < Time.time)
            {
                if (_intensityValue < _startValue + 1.0f)
                {
                    // At 5 units per second, rising from 0.01 to 1.01 takes about 0.2 s. The last
                    // frame's step can overshoot the bound.
                    _intensityValue += Time.deltaTime * 5;
                    if (BlueBeacon != null && _active) BlueBeacon.SetFloat("_Intensity", _intensityValue);
                    // Red gets one minus the value: 0.99 at value 0.01 and -0.01 at value 1.01.
                    if (RedBeacon != null && _active) RedBeacon.SetFloat("_Intensity", 1.0f - _intensityValue);
                }
                else
                {
                    _onphase = false;
                _phaseTime = Time.time + 0.2f;
                }
            }
        }
        else
        {
            if (_phaseTime < Time.time)
            {
                if (_intensityValue > _startValue)
                {
                    _intensityValue -= Time.deltaTime * 5;
                    if (BlueBeacon != null && _active) BlueBeacon.SetFloat("_Intensity", _intensityValue);
                    if (RedBeacon != null && _active) RedBeacon.SetFloat("_Intensity", 1.0f - _intensityValue);
                }
                else
                {
                    _onphase = true;
                    _phaseTime = Time.time + 0.2f;
                }
            }
        }

        // Lights use double the value, so at a value of 0.5 both lights reach 1.0.
        if (RedLight) RedLight.intensity = (1.0f - _intensityValue) * 2;
        if (BlueLight) BlueLight.intensity = (_intensityValue) * 2;
    }

    public void Activate(bool active)
    {
        _active = active;
        if (!_active)
        {
            if (BlueBeacon) BlueBeacon.SetFloat("_Intensity", _startValue);
            if (RedBeacon) RedBeacon.SetFloat("_Intensity", _startValue);
            if (BlueLight) BlueLight.intensity = _startValue;
            if (RedLight) RedLight.intensity = _startValue;
        }
        // Lights are enabled only while active; Initialize leaves them disabled.
        if (BlueLight) BlueLight.enabled = active;
        if (RedLight) RedLight.enabled = active;
    }
}
