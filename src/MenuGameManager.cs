/*
 * Drives the main menu scene: it makes sure one shared game-data object exists, loads or seeds the
 * local player's save, hands shared services to every sheet, and shows the first sheet a few
 * frames after start. Each frame it watches for the back key, sends pending store purchases and
 * refunds to the server, and ties radio volume to the menu music. Server replies update items,
 * vehicles, funds and unlocked purchases, save locally and notify the active sheet. Two one-shot
 * timers re-arm themselves: one uploads queued stats one batch at a time, and the other rotates a
 * rewarded-ad offer button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

public class MenuGameManager : MonoBehaviour {

	/// <summary>
	/// Instantiated only when no object named _GameData_ is in the scene, so a data object from an
	/// earlier load of the scene is reused.
	/// </summary>
	public GameObject GameDataPrefab;

	public MenuSheetManager SheetManager;
	public GameObject Sheets;
	public WelcomeSheet WelcomeSheet;
	public GarageSheet GarageSheet;

	[Space(10)]
	public Light MainLight;
	public NumberDisplay AmountDisplay;
	public NumberDisplay FundsDisplay;

	[Space(10)]
	public OfferUI Offer;
	public UIButton[] OfferBtns;

	[Space(10)]
	public AudioSource MenuAudio;
	public AudioSource RadioChatter;

	public UIWidget UIBase;

	/// <summary>
	/// Assigned in Awake, so it is already set when other scripts in the scene run their Start
	/// methods.
	/// </summary>
	static MenuGameManager __instance;
	public static MenuGameManager Instance { get { return __instance; } }

	/// <summary>
	/// Holds the frame on which the first sheet is shown; -1 means Update has not run yet.
	/// </summary>
	int _initFrame = -1;
	bool _initialized;
	/// <summary>
	/// Both timers fire once and are re-created each time; the fields keep the latest handle so
	/// OnDestroy can cancel it.
	/// </summary>
	vp_Timer _syncStatsTimer;
	vp_Timer _offerTimer;

	MenuSheet _firstSheet;
	APIManager _api;
	GameDataProperties _data;
	LocalPlayer _local;
	/// <summary>
	/// The offer button now on screen, or null when none is; it is cleared when an offer pays out
	/// or when the timer hides it.
	/// </summary>
	UIButton _currentOffer;


	void Awake()
	{
		// Looking the object up by name before instantiating keeps a single shared data object
		// when the menu scene loads again.
		GameObject GameData = GameObject.Find ("_GameData_");

		if (GameData == null)
		{
			GameData = Object.Instantiate(GameDataPrefab);
			GameData.name = "_GameData_";
		}

		_data = GameData.GetComponent<GameDataProperties>();

		// The field of view widens to 75 when the long side is under 1.5 times the short side. For
		// example, 1024x768 gives 1.33 and gets 75, while 1920x1080 gives 1.78 and keeps the
		// camera's own value.
		if (Screen.width > Screen.height)
		{
			float ratio = (float)Screen.width / (float)Screen.height;
			if (ratio < 1.5f)
			{
				Camera.main.fieldOfView = 75;
			}
		}
		else
		{
			float ratio = (float)Screen.height / (float)Screen.width;
			if (ratio < 1.5f)
			{
				Camera.main.fieldOfView = 75;
			}
		}

		__instance = this;
	}

	// Use this for initialization
	void Start () 
	{
		bool firstPass = false;
		bool failedLoad = false;

		// firstPass is true only when the save is loaded during this run; later returns to the
		// menu get the start-up ad check and the stats sync.
		_local = LocalPlayer.Instance();

		_api = APIManager.Instance;

		MenuSheet[] sheets = Sheets.GetComponentsInChildren<MenuSheet>(true);
		// SaveGameLoaded persists on the player object, so this block runs once per session and
		// not on every return to the menu.
		if (!_local.SaveGameLoaded)
		{
			// After a failed load, the quality level is chosen from available memory, and the
			// current vehicle is marked owned so the garage has one to show.
			if (!_local.Load(_data))
			{
				Debug.Log("Unable to load saved data!");
				if (Globals.IsLowMemory())
				{
					_local.GameQuality = Quality.eLow;
					_local.Traffic = false;
					QualitySettings.SetQualityLevel(0, true);
				}
				else
				{
					QualitySettings.SetQualityLevel(1, true);
				}

				VehicleProperties properties = _data.GetVehicle(_local.VehicleID);
				if (properties != null)
					properties.Owned = true;

				failedLoad = true;
			}

			firstPass= true;

			_local.SaveGameLoaded = true;
		}

		NGUITools.soundVolume = 1.0f;
		_local.RealGameplay = true;

		// The fade's target volume comes from the saved music setting, so the menu music rises to
		// the player's chosen level.
		GetComponent<TweenVolume>().to = _local.MusicVolume;

		// Every sheet, including inactive children, gets the shared manager, API, player and data
		// before any sheet is shown.
		foreach (MenuSheet sheet in sheets)
		{
			sheet.Initialize(SheetManager, _api, _local, _data);
		}

		_firstSheet = WelcomeSheet;

        GarageSheet.SpawnVehicle(_local.VehicleID);

		// A video ad plays on a return to the menu only when ads are on and a video is already
		// loaded; it never plays on the first pass.
		if (!firstPass && _local.IsAds())
		{
			if (_local.Ads.IsVideoReady()) {
				_local.Ads.ShowVideo (null);
			}
		}

		if (!firstPass)
		{
			// Stats sync starts one second after a return to the menu and is not started on the
			// first pass.
			_syncStatsTimer = vp_Timer.In (1f, SynchronizeStats, 1, 0f);
		}

		if (failedLoad)
		{
			// The welcome message appears only when no save could be loaded.
			MessageManager.Instance.AddMessage ("欢迎进入消防世界.", "欢迎", null, null);
		}

		// The first offer appears after a random 5 to 10 seconds.
		_offerTimer = vp_Timer.In(Random.Range(5f, 10f), OnOfferTimer, 1, 0f);
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The first Update sets the target five frames ahead, and the first sheet activates on
		// exactly that frame. By then MenuSheetManager.Start has set the overlay and the delegates
		// that ActivateSheet uses.
		if (_initFrame == -1)
		{
			_initFrame = Time.frameCount + 5;
		}
		if (!_initialized && _initFrame == Time.frameCount) 
		{
			_initialized = true;
			SheetManager.ActivateSheet (_firstSheet, true);
		}

		// On the welcome sheet the back key exits the game; elsewhere it steps back only when the
		// active sheet is an SSMenuSheet with a previous sheet.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (SheetManager.ActiveSheet == WelcomeSheet)
			{
				WelcomeSheet.OnExitGame();
			}
			else
			{
				SSMenuSheet sheet = SheetManager.ActiveSheet as SSMenuSheet;
				if (sheet && sheet.PrevSheet != null)
					sheet.OnPrevButton();
			}
		}

        // The L key turns on the alarm beacons of the vehicle shown in the garage.
        if (Input.GetKeyDown(KeyCode.L))
        {
            AlarmBeacons b = GarageSheet.VIM.GetComponent<AlarmBeacons>();
            b.Activate(true);
        }

		// At most one pending purchase and one refund are handled per frame, and only while
		// online.
		if (_local.Online)
		{
			Product product = _local.GetPurchase();
			if (product != null)
			{
				// Remove Purchase from local player.
				_local.RemovePurchase(product);
				// The purchase is removed and saved before the request, so a later frame does not
				// send it again; SendIAPServer unlocks the content locally before the server
				// confirms.
				_local.Save(_data);

				SendIAPServer(product, product.receipt);
			}

			Product refund = _local.GetRefund();
			if (refund != null)
			{
				MessageManager.Instance.AddMessage("'" + refund.metadata.localizedTitle + "' has been refunded!", "Info");

				// The refunded product is locked locally at once; the server is then told, and its
				// reply rebuilds owned items, vehicles and purchases.
				_data.LockLocalIap(refund.definition.id, _local);

                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("id", _local.ActiveProfile.ID);
                args.Add("iapid", refund.definition.id);
				_api.SendRequest("/refundiap/", args, OnIAPRefundedCompleted, refund.definition.id);
			}
		}

		if (RadioChatter && MenuAudio)
		{
			// Radio chatter always plays at half the menu music volume, so music fades and the
			// volume slider carry over to it.
			RadioChatter.volume = MenuAudio.volume / 2;
		}
	}

	/// <summary>
	/// Unlocks the product locally, then posts the receipt. The product travels as request context
	/// so OnIAPServerCompleted can confirm it or lock it again.
	/// </summary>
	void SendIAPServer(Product item, string receipt)
	{
		_data.UnlockLocalIap(item.definition.id, _local);

		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("id", _local.ActiveProfile.ID);
		args.Add("iapid", item.definition.id);
		args.Add("store", 0);
		args.Add("receipt", receipt);
		_api.SendRequest("/iap/", args, OnIAPServerCompleted, item);
	}

	/// <summary>
	/// Rebuilds owned state from the server's lists after a refund. Items are cleared and re-added,
	/// and vehicles are marked owned with their fire and mileage counts. If the active vehicle is
	/// missing, the first listed vehicle becomes active and is spawned; otherwise the garage
	/// reloads properties only when the active item set changed.
	/// </summary>
	void OnIAPRefundedCompleted(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			SSMenuSheet sheet = SheetManager.ActiveSheet as SSMenuSheet;

			bool reloadItems = false;
			if (r.Dict.Contains("items"))
			{
				_local.ClearItems();

				IList items = r.Dict["items"] as IList;
				foreach (object item in items)
				{
					// Numbers arrive boxed as long, so they are unboxed to long before narrowing;
					// casting the object straight to int would throw.
					int itemid = (int)(long)item;
					_local.AddItem(itemid);
				}
				reloadItems = _data.UpdateActiveItems();
			}

			if (r.Dict.Contains("vehicles"))
			{
				bool foundActiveVehicle = false;

				IList vehicles = r.Dict["vehicles"] as IList;
				VehicleProperties firstVehicle = null;
				foreach(object vehicle in vehicles)
				{
					IList vlist = vehicle as IList;
					// Each vehicle entry is a list holding id, fire count and mileage, in that
					// order.
					int id = (int)(long)vlist[0];
					int fires = (int)(long)vlist[1];
					int mileage = (int)(long)vlist[2];

					VehicleProperties vp = _data.GetVehicle(id);
					if (id == _local.VehicleID)
						foundActiveVehicle = true;
					vp.Owned = true;
					vp.Fires = fires;
					vp.Mileage = mileage;

					if (firstVehicle == null)
						firstVehicle = vp;
				}

				if (!foundActiveVehicle && firstVehicle != null)
				{
					_local.VehicleID = firstVehicle.ID;
					GarageSheet.SpawnVehicle(_local.VehicleID);
				}
				else if (reloadItems)
				{
					GarageSheet.ResetProperties();
				}
			}

			// The purchase list is always cleared, so a reply without an iap key leaves the player
			// with no purchases.
			_local.ClearIap();
			if (r.Dict.Contains("iap"))
			{
				IList iaps = r.Dict["iap"] as IList;
				foreach(string iap in iaps)
					_local.AddIap(iap);
			}

			if (sheet)
				sheet.OnBuyIAPCompleted(r);
		}
		else
		{
			SheetManager.Notification.Add(r.Error, true);
		}
	}

	/// <summary>
	/// On success, records the purchase, takes funds from the server's value, saves, and confirms
	/// the store transaction only for products that are not free. Items and vehicles in the reply
	/// are added to what the player already owns rather than replacing it.
	/// </summary>
	void OnIAPServerCompleted(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			Product product = r.Context as Product;

			string iapid = SSTools.GetDictString("iapid", r.Dict);
			_local.AddIap(iapid);

            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            _local.Save(_data);

			if (!_local.IsFreeIap(iapid))
			{
				IAPManager.Instance.CompletePurchase(product);
			}

			SSMenuSheet sheet = SheetManager.ActiveSheet as SSMenuSheet;

			if (r.Dict.Contains("items"))
			{
				IList items = r.Dict["items"] as IList;
				foreach (object item in items) 
				{
					int itemid = (int)(long)item;
					_local.AddItem(itemid);
				}
			}

			if (r.Dict.Contains("vehicles"))
			{
				IList vehicles = r.Dict["vehicles"] as IList;
				foreach(object vehicle in vehicles)
				{
					IList vlist = vehicle as IList;
					int id = (int) (long) vlist[0];
					VehicleProperties vp = _data.GetVehicle(id);
					if (vp != null)
						vp.Owned = true;
				}
			}

			SheetManager.Notification.Add("Thank you!\nPurchase Successful!", true);

			if (sheet)
			{
				sheet.UpdateFunds();
				sheet.OnBuyIAPCompleted(r);
			}
		}
		else
		{
			// A rejected receipt locks again the product unlocked in SendIAPServer; an ended free
			// promotion clears the free-purchase state; any other error only shows a message.
			if (r.Error == "errIAPReceipt")
			{
				// Failed to confirm IAP from server
				Product product = r.Context as Product;
				if (product != null)
					_data.LockLocalIap(product.definition.id, _local);
			}
			else if (r.Error == "errFreeIAP")
			{
				MessageManager.Instance.AddMessage("Sorry, this free product promotion has ended.\n\nJalleRel Team", "Info");
				_local.ClearFreeIap();
			}
			else
			{
				MessageManager.Instance.AddMessage("Sorry, there has been a problem to receive your purchase. Make sure you are connected to Internet & restart the game! For more info please write to support@gamestudio.example\n\nJalleRel Team", "Info");
			}
		}
	}

	/// <summary>
	/// Sends one pending stats batch with the current serial. It returns without rescheduling when
	/// the profile has no unique id, the player is offline or no batch is queued.
	/// </summary>
	void SynchronizeStats()
	{
		Profile pro = _local.ActiveProfile;
		if (string.IsNullOrEmpty(pro.UniqueId))
			return;

		if (!_local.Online)
			return;

		Stats stats = pro.GetNextStats();
		if (stats != null)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", pro.ID);
			args.Add("serial", pro.StatSerial);
			args.Add("stats", stats.StatDict);

			// A full save and its serial are attached until the server has accepted one, after
			// which ServerSaved stays true.
			if (!_local.ServerSaved)
			{
				string save = _local.GetSaveForServer(_data);
				args.Add("save", save);
				args.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
			}

			// The lambda captures the profile and batch, so the callback removes exactly the batch
			// that was sent.
			_api.SendRequest("/stats/", args, (r) => { SyncStatsCallback(r, pro, stats); } );
		}
	}

	/// <summary>
	/// Every outcome removes the batch and saves, so a batch that fails is dropped and not retried.
	/// Only success stores the new serial and schedules the next batch after one second; serial and
	/// no-vehicle errors mark the save as accepted and end the loop.
	/// </summary>
	void SyncStatsCallback(APIResponse r, Profile pro, Stats s)
	{
		if (r.IsResponseSuccess())
		{
			pro.StatSerial = SSTools.GetDictInt("serial", r.Dict);
			pro.RemoveStats(s);
			_local.ServerSaved = true;
			_local.Save(_data);
			_syncStatsTimer = vp_Timer.In (1f, SynchronizeStats, 1, 0f);
		}
		else if (r.Error == "errSerial" || r.Error == "errNoVehicle")
		{
			_local.ServerSaved = true;
			pro.RemoveStats(s);
			_local.Save(_data);
		}
		else
		{
			pro.RemoveStats(s);
			_local.Save(_data);
		}
	}

	/// <summary>
	/// The pressed button's Tag gives the offer type. The reward shown is AdValue scaled by the
	/// bonus: for example, 100 with Bonus 0.25 rounds to 125.
	/// </summary>
	public void OnOfferBtn()
	{
		Tag tag = UIButton.current.GetComponent<Tag> ();

		Offer.Show (tag.IntValue, Mathf.RoundToInt(_local.AdValue * (1 + _local.Bonus)), OnOfferOk, OnOfferCancel);
	}

	void OnOfferOk(object args)
	{
		// Cancelling the pending offer timer keeps it from hiding the button while the ad plays;
		// OnOfferReceived schedules the next check.
		int type = (int)args;

		if (_offerTimer != null)
		{
			_offerTimer.Cancel ();
		}

		_local.Ads.ShowRewardedVideo (() =>
			{
				OnOfferAdCompleted(type);
			});
	}

    /// <summary>
    /// Runs after the rewarded video finishes and asks the server to grant the chosen offer type.
    /// </summary>
    void OnOfferAdCompleted(int type)
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        args.Add("id", _local.ActiveProfile.ID);
        args.Add("type", type);
        _api.SendRequest("/offer/", args, OnOfferReceived);
    }

	/// <summary>
	/// Funds come from the server, and type 3 also washes the vehicle and records the wash
	/// achievement. On success the button hides and the next offer comes in 50 to 120 seconds; on
	/// failure the button stays and the timer restarts in 20 to 40 seconds.
	/// </summary>
	void OnOfferReceived(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			int funds = SSTools.GetDictInt("funds", r.Dict);
			int offerType = SSTools.GetDictInt("type", r.Dict);

			if (offerType == 3)
			{
				GarageSheet.WashVehicle();
				AchievementManager.Instance.SetProgress("washed", true);
			}

			if (funds != _local.Funds)
			{
				_local.Funds = funds;
				SSMenuSheet sheet = SheetManager.ActiveSheet as SSMenuSheet;
				if (sheet)
					sheet.UpdateFunds();
			}
			_local.Save (_data);

			_currentOffer.gameObject.SetActive(false);
			_currentOffer = null;

			_offerTimer = vp_Timer.In (Random.Range(50f, 120f), OnOfferTimer, 1, 0f);
		}
		else _offerTimer = vp_Timer.In (Random.Range(20f, 40f), OnOfferTimer, 1, 0f);
	}

	void OnOfferCancel()
	{
	}

	/// <summary>
	/// Alternates between showing and hiding. A visible button is hidden and the next check comes
	/// in 20 to 40 seconds; otherwise the next check comes in 15 to 30 seconds, and a button
	/// appears only if a rewarded video is ready.
	/// </summary>
	void OnOfferTimer()
	{
		if (_currentOffer != null)
		{
			_offerTimer = vp_Timer.In (Random.Range(20f, 40f), OnOfferTimer, 1, 0f);
			_currentOffer.gameObject.SetActive (false);
			_currentOffer = null;
		}
		else
		{
			_offerTimer = vp_Timer.In (Random.Range(15f, 30f), OnOfferTimer, 1, 0f);

			if (_local.Ads.IsRewardedVideoReady ())
			{
				// This is a weighted pick: button 0 starts with two entries, and a cleaner vehicle
				// adds entries for button 1. Dirt 0.15 gives [0,0,1,1], a 50% chance of button 1;
				// dirt 0.05 gives [0,0,1,1,1], 60%; dirt of 0.4 or more always picks button 0.
				List<int> offers = new List<int> ();
				offers.Add (0);
				offers.Add (0);

				VehicleProperties properties = _data.GetVehicle (_local.VehicleID);
				if (properties.Dirt < 0.4f)
				{
					offers.Add (1);
					if (properties.Dirt < 0.2f)
						offers.Add (1);
					if (properties.Dirt < 0.1f)
						offers.Add (1);
				}

				int choice = offers [Random.Range (0, offers.Count)];
				// Only the chosen button stays active; all others are hidden.
				for (int i = 0; i < OfferBtns.Length; i++)
					OfferBtns [i].gameObject.SetActive (i == choice);
				_currentOffer = OfferBtns [choice];

				// The scale tween is rewound before playing, so the pop-in runs from its start
				// every time.
				TweenScale tween = _currentOffer.GetComponent<TweenScale> ();
				if (tween)
				{
					tween.ResetToBeginning ();
					tween.PlayForward ();
				}
			}
		}
	}

	/// <summary>
	/// Cancels both timers so their callbacks do not run on this destroyed manager.
	/// </summary>
	void OnDestroy()
	{
		SheetManager.Notification.CancelActiveMessage(true);

		if (_syncStatsTimer != null)
		{
			_syncStatsTimer.Cancel ();
			_syncStatsTimer = null;
		}

		if (_offerTimer != null)
		{
			_offerTimer.Cancel ();
			_offerTimer = null;
		}
	}

	/// <summary>
	/// Passes pause and resume on to the ad system; _local is still null if a pause arrives before
	/// Start.
	/// </summary>
	void OnApplicationPause(bool pauseState)
	{
		if (_local != null)
			_local.Ads.OnPause(pauseState);
	}
}
