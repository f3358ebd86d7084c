/*
 * Base class for menu pages. A sheet shows and hides its listed objects and moves to a linked next
 * or previous sheet through the shared manager, optionally playing a camera path of matching
 * length.
 */
using UnityEngine;

public class MenuSheet : MonoBehaviour {

	public GameObject[] Objs;

	public MenuSheet NextSheet;
	public MenuSheet PrevSheet;

	public CameraPathAnimator NextAnim;
	public bool ReverseNextAnim;
	public CameraPathAnimator PrevAnim;
	public bool ReversePrevAnim;

	protected MenuSheetManager _manager;
	protected LocalPlayer _local;
	protected APIManager _api;
	/// <summary>
	/// True only from the end of the fade-in until the next deactivation; subclasses use it to
	/// ignore UI events fired while ActivateSheet fills in values.
	/// </summary>
	protected bool _sheetVisible = false;
	protected GameDataProperties _data;

	protected virtual void Awake()
	{
		// Sheets start hidden; Initialize later replaces the manager found here.
		_manager = GetComponentInParent<MenuSheetManager>();

		DeactivateSheet ();
	}

	// Use this for initialization
	protected virtual void Start () {
	}
	
	// Update is called once per frame
	protected virtual void Update () {
	}

	public virtual void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
	{
		_manager = mgr;
		_api = api;
		_local = local;
		_data = gd;
	}

	public virtual void ActivateSheet()
	{
		foreach (GameObject go in Objs)
			go.SetActive (true);
	}

	public virtual void DeactivateSheet()
	{
		foreach (GameObject go in Objs)
			go.SetActive (false);
		_sheetVisible = false;
	}

	public virtual void OnFadeInCompleted()
	{
		_sheetVisible = true;
	}

	public virtual void OnFadeInStarted()
	{
	}

	public virtual void OnFadeOutStarted()
	{
	}

	public virtual void OnNextButton()
	{
		if (NextSheet)
		{
			// The camera path plays only when the manager accepts the switch, and the overlay gets
			// the path's duration, split between fade-out and fade-in.
			if (_manager.ActivateSheet(NextSheet, false, (NextAnim==null)?0:NextAnim.animationDuration))
			{
				if (NextAnim)
				{
					if (ReverseNextAnim)
						NextAnim.PlayReverse();
					else
						NextAnim.PlayForward();
				}
			}
		}
	}

	public virtual void OnPrevButton()
	{
		if (PrevSheet)
		{
			if (_manager.ActivateSheet(PrevSheet, false, (PrevAnim==null)?0:PrevAnim.animationDuration))
			{
				if (PrevAnim)
				{
					if (ReversePrevAnim)
						PrevAnim.PlayReverse();
					else
						PrevAnim.PlayForward();
				}
			}
		}
	}

	protected virtual void OnDestroy()
	{
	}
}
