using UnityEngine;

/// <summary>
/// The fire fight's controls: holding Spray sprays water at the fire; Leave, or the fire going out,
/// ends the fight through the completion callback.
/// </summary>
public class FireUI : MonoBehaviour
{
	public GameObject SprayButton;
	public UILabel WaterLabel;

	SSTools.Callback _completed;
	bool _spraying;

	public bool Spraying { get { return _spraying && gameObject.activeInHierarchy; } }

	void Start()
	{
		UIEventListener.Get(SprayButton).onPress += (go, pressed) => _spraying = pressed;
	}

	public void Show(SSTools.Callback completed)
	{
		_completed = completed;
		_spraying = false;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		_spraying = false;
		gameObject.SetActive(false);
	}

	public void SetWater(float litres)
	{
		WaterLabel.text = Mathf.RoundToInt(litres) + "升";
	}

	public void OnLeave()
	{
		SSTools.Callback done = _completed;
		_completed = null;
		if (done != null) done();
	}
}
