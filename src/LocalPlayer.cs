using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player on this device: money, fires, owned items and store products, options, the profile,
/// and the save game kept encrypted under the PlayerPrefs key "save".
/// </summary>
public class LocalPlayer
{
	const string SaveName = "save";
	const string SavePassword = "fes-local-save";
	static readonly byte[] SaveSalt = { 0x46, 0x45, 0x53, 0x2d, 0x73, 0x61, 0x76, 0x65 };

	static LocalPlayer _instance;

	public static LocalPlayer Instance()
	{
		if (_instance == null)
		{
			_instance = new LocalPlayer();
		}
		return _instance;
	}

	public int Funds;
	public int Fires;
	public int VehicleID = 1;
	public string Token = string.Empty;
	public string Spawn = "0_0 East";
	public int AdValue = 500;
	public float Bonus;
	public int FuelPrice = 2;

	public float MusicVolume = 1f;
	public float SoundFxVolume = 1f;
	public float SSensitivity = 1f;
	public InputMode InputMode;
	public Quality GameQuality = Quality.eHigh;
	public GearboxType Gearbox = GearboxType.eNone;
	public bool Traffic = true;
	public int DayNightType;
	public int RainMode;
	public int ShadowMode;
	public int MirrorMode;
	public int DriveCam;
	public float DayLength = 1200f;
	public float TimeOfDay = 0.4f;
	public float TimeStart;

	/// <summary>Whether the server answered the last request; taken as true until one fails.</summary>
	public bool Online = true;
	public bool RealGameplay;
	public bool SaveGameLoaded;
	public bool ServerSaved;
	public bool ServiceInitializeCompleted;
	public bool Services;
	public bool LoadAdOnLevelLoad;

	AdsManager _ads = new AdsManager();
	Profile _activeProfile = Profile.Create();

	public AdsManager Ads { get { return _ads; } }
	public Profile ActiveProfile { get { return _activeProfile; } }

	List<int> _items = new List<int>();
	List<string> _iaps = new List<string>();
	List<string> _freeIaps = new List<string>();
	List<Product> _purchases = new List<Product>();

	public bool IsItem(int id) { return _items.Contains(id); }
	public void AddItem(int id) { if (!_items.Contains(id)) _items.Add(id); }
	public void RemoveItem(int id) { _items.Remove(id); }
	public void ClearItems() { _items.Clear(); }

	public bool IsIap(string id) { return _iaps.Contains(id); }
	public void AddIap(string id) { if (!_iaps.Contains(id)) _iaps.Add(id); }
	public void ClearIap() { _iaps.Clear(); }
	public bool IsFreeIap(string id) { return _freeIaps.Contains(id); }
	public void ClearFreeIap() { _freeIaps.Clear(); }

	/// <summary>Ads show until the player has bought anything in the store.</summary>
	public bool IsAds() { return _iaps.Count == 0; }

	/// <summary>Shadow mode 0 follows the quality, 1 forces them on, 2 off.</summary>
	public bool IsShadows() { return ShadowMode == 1 || (ShadowMode == 0 && GameQuality == Quality.eHigh); }

	public void AddPurchase(Product p) { _purchases.Add(p); }
	public void RemovePurchase(Product p) { _purchases.Remove(p); }
	public Product GetPurchase() { return _purchases.Count > 0 ? _purchases[0] : null; }

	/// <summary>
	/// A store product the player holds that the store no longer has a receipt for: refunded. Only
	/// products that are kept (not consumed) hold a receipt; each is handed out once.
	/// </summary>
	public Product GetRefund()
	{
		if (!Globals.BillerReady) return null;
		foreach (string id in _iaps)
		{
			Product p = IAPManager.Instance.GetProduct(id);
			if (p != null && p.definition.type != ProductType.Consumable && !p.hasReceipt)
			{
				_iaps.Remove(id);
				return p;
			}
		}
		return null;
	}

	/// <summary>
	/// Reads the save; false when there is none or it can't be read, leaving the defaults. Either way
	/// the achievements are restored and registered, and the ads started for this profile.
	/// </summary>
	public bool Load(GameDataProperties data)
	{
		TimeStart = Time.realtimeSinceStartup;
		IDictionary save = null;
		if (PlayerPrefs.HasKey(SaveName))
		{
			string json = SSTools.Decrypt(PlayerPrefs.GetString(SaveName), SavePassword, SaveSalt);
			save = MiniJSONSS.Json.Deserialize(json) as IDictionary;
		}
		if (save != null)
		{
			Funds = SSTools.GetDictInt("funds", save);
			Fires = SSTools.GetDictInt("fires", save);
			VehicleID = SSTools.GetDictInt("vehicle", save);
			_items.Clear();
			foreach (object o in save["items"] as IList) _items.Add(System.Convert.ToInt32(o));
			_iaps.Clear();
			foreach (object o in save["iap"] as IList) _iaps.Add(o as string);
			_freeIaps.Clear();
			foreach (object o in save["freeiap"] as IList) _freeIaps.Add(o as string);

			IDictionary opt = save["options"] as IDictionary;
			MusicVolume = SSTools.GetDictFloat("music", opt);
			SoundFxVolume = SSTools.GetDictFloat("fx", opt);
			SSensitivity = SSTools.GetDictFloat("sensitivity", opt);
			InputMode = (InputMode)SSTools.GetDictInt("input", opt);
			GameQuality = (Quality)SSTools.GetDictInt("quality", opt);
			Gearbox = (GearboxType)SSTools.GetDictInt("gearbox", opt);
			Traffic = SSTools.GetDictBool("traffic", opt);
			DayNightType = SSTools.GetDictInt("daynight", opt);
			RainMode = SSTools.GetDictInt("rain", opt);
			ShadowMode = SSTools.GetDictInt("shadow", opt);
			MirrorMode = SSTools.GetDictInt("mirror", opt);
			DriveCam = SSTools.GetDictInt("camera", opt);
			TimeOfDay = SSTools.GetDictFloat("time", opt);

			data.Data = save["data"];
			_activeProfile = Profile.Deserialize(save["profile"] as IDictionary);
			AchievementManager.Instance.DeSerialize(save["achievements"] as IDictionary);
		}
		AchievementManager.Instance.Initialize(Services);
		Ads.SetUser(ActiveProfile.ID);
		Ads.Initialize();
		return save != null;
	}

	public void Save(GameDataProperties data)
	{
		PlayerPrefs.SetString(SaveName, SSTools.Encrypt(GetSaveForServer(data), SavePassword, SaveSalt));
	}

	/// <summary>The save game as JSON text; the time of day is brought up to now first.</summary>
	public string GetSaveForServer(GameDataProperties data)
	{
		float now = Time.realtimeSinceStartup;
		TimeOfDay = (TimeOfDay + (now - TimeStart) / DayLength) % 1f;
		TimeStart = now;

		Dictionary<string, object> opt = new Dictionary<string, object>();
		opt.Add("music", MusicVolume);
		opt.Add("fx", SoundFxVolume);
		opt.Add("sensitivity", SSensitivity);
		opt.Add("input", (int)InputMode);
		opt.Add("quality", (int)GameQuality);
		opt.Add("gearbox", (int)Gearbox);
		opt.Add("traffic", Traffic);
		opt.Add("daynight", DayNightType);
		opt.Add("rain", RainMode);
		opt.Add("shadow", ShadowMode);
		opt.Add("mirror", MirrorMode);
		opt.Add("camera", DriveCam);
		opt.Add("time", TimeOfDay);

		Dictionary<string, object> save = new Dictionary<string, object>();
		save.Add("funds", Funds);
		save.Add("fires", Fires);
		save.Add("vehicle", VehicleID);
		save.Add("items", _items);
		save.Add("iap", _iaps);
		save.Add("freeiap", _freeIaps);
		save.Add("options", opt);
		save.Add("data", data.Data);
		save.Add("profile", ActiveProfile.Serialize());
		save.Add("achievements", AchievementManager.Instance.Serialize());
		return MiniJSONSS.Json.Serialize(save);
	}

	/// <summary>
	/// Signs a save for the server: the MD5 of the save, the profile's key and the server's clock in
	/// minutes (local seconds plus the server's offset), as hex.
	/// </summary>
	public static string GetSaveSerial(string save, string key, int offset)
	{
		return SSTools.GetHexString(SSTools.GetMD5(save + key + ((SSTools.Seconds() + offset) / 60)));
	}

	/// <summary>Opens the cloud save of the signed-in player; the start goes on when it answers.</summary>
	public void LoadCloudSaveGame()
	{
		GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(Globals.CloudSaveName,
			GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
			GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime,
			(status, game) => { ServiceInitializeCompleted = true; });
	}
}
