using UnityEngine;

/// <summary>
/// A fire site in a cell. It takes the state of its fire data when its cell loads; its trigger
/// offers the fight; while the player sprays, the truck's water (stronger with suppressant) brings
/// the fire down a level for every LitresPerLevel times its category, until it is out.
/// </summary>
public class IWFire : IWAsset
{
	public static IWFire current;

	public GameObject[] Flames;
	public float LitresPerLevel = 100f;
	public bool EnableTrigger = true;
	public bool Extinguished;
	public int LodIdx;

	FireObjectData _fod;
	VehicleInputManager _vim;
	FireUI _ui;
	FPSMovement _fps;
	float _left;
	float _suppressant;

	public int Number { get { return Data.number; } }
	public FireObjectData FOD { get { return _fod; } }
	public FireCategory FireCat { get { return (FireCategory)_fod.Category; } }

	void Start()
	{
		if (Game != null) Game.OnFireAssetLoaded(this);
	}

	public void Initialize(FireObjectData fod)
	{
		_fod = fod;
		LodIdx = fod.FireLod;
		Extinguished = fod.Burned;
		EnableTrigger = !Extinguished;
		_left = LitresPerLevel * fod.Category;
		ShowFlames();
	}

	void ShowFlames()
	{
		for (int i = 0; i < Flames.Length; i++) Flames[i].SetActive(!Extinguished && i <= LodIdx);
	}

	protected override void OnPlayer(bool entered)
	{
		if (_fod == null || !EnableTrigger) return;
		if (entered) current = this;
		Game.ShowFireButton(entered);
	}

	public void StartFireFight(VehicleInputManager vim, FireUI ui, FPSMovement fps)
	{
		_vim = vim;
		_ui = ui;
		_fps = fps;
		_suppressant = 0f;
		_fod.WaterUsed = 0f;
		if (_fps != null)
		{
			_fps.transform.position = vim.transform.position;
			_fps.gameObject.SetActive(true);
		}
		ui.SetWater(vim.Water);
	}

	void Update()
	{
		if (_ui == null || !_ui.Spraying || Extinguished) return;
		float used = Mathf.Min(_vim.PumpLPS * Time.deltaTime, _vim.Water);
		if (used <= 0f) return;
		_suppressant += used * _vim.Suppressant;
		_vim.Water -= used;
		_fod.WaterUsed += used;
		_ui.SetWater(_vim.Water);
		_left -= used * (1f + 2f * _vim.Suppressant);
		while (_left <= 0f && !Extinguished)
		{
			_left += LitresPerLevel * _fod.Category;
			if (LodIdx == 0) Extinguished = true;
			else LodIdx--;
		}
		ShowFlames();
		if (Extinguished) _ui.OnLeave();
	}

	public void StopFireFight()
	{
		AchievementManager.Instance.AddProgress("water", Mathf.RoundToInt(_fod.WaterUsed));
		if (_suppressant > 0f) AchievementManager.Instance.SetProgress("suppressant", true);
		if (Extinguished && _suppressant >= _fod.WaterUsed) AchievementManager.Instance.SetProgress("all_suppressant", true);
		if (_fps != null) _fps.gameObject.SetActive(false);
		_ui = null;
		_vim = null;
	}
}
