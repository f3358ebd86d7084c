/*
 * Runs the intro scene until play services are ready, then loads the menu through the LevelLoader
 * scene. Start initializes in-app purchasing if needed, activates the play games platform and
 * marks services as initialized. When the intro animation ends, loading is allowed at once, or the
 * title tween plays while services are still pending. Update quits on Escape, loads once both
 * services and _canLoadLevel are ready, and reverses the title tween while waiting.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class IntroManager : MonoBehaviour {
    public TweenAlpha TitleTween;

    protected LocalPlayer _local;
    protected bool   _canLoadLevel;
    protected bool   _waiting;

    public void Awake() {
        Application.targetFrameRate = 30;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public void Start() {
        _local = LocalPlayer.Instance();

        if (!_local.SaveGameLoaded && !Globals.BillerReady)
        {
            IAPManager.Instance.Initialize(_local);
        }

        PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build());
        PlayGamesPlatform.DebugLogEnabled = Globals.Beta;
        PlayGamesPlatform.Activate();
        // Marked complete right after activation; OnAuthenticated also sets it when authentication
        // fails.
        _local.ServiceInitializeCompleted = true;
    }

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Debug.LogError("====退出====");
			Application.Quit();
		}

        if (_local.ServiceInitializeCompleted && _canLoadLevel) {
            // Disabling the component first means the scene load is requested only once.
            enabled = false;
            Globals.NextLevelName = "Menu";
            UnityEngine.SceneManagement.SceneManager.LoadScene("LevelLoader");
        }

        if (_waiting && _local.ServiceInitializeCompleted && !TitleTween.enabled) {
            TitleTween.PlayReverse();
        }
    }

    public void OnIntroFinished() {
        if (_local.ServiceInitializeCompleted) {
            _canLoadLevel = true;
        } else {
            TitleTween.PlayForward();
        }
    }

    public void OnTitleFinished() {
        // The title tween finishes twice. After playing forward, it sets _waiting so that Update
        // reverses it; after the reverse, it allows loading.
        if (!_waiting) {
            _waiting = true;
            return;
        } else {
            _waiting = false;
            _canLoadLevel = true;
        }
    }

    private void OnAuthenticated(bool success) {
        // Failure turns services off and counts initialization as done; success goes on to load
        // the cloud save.
        _local.Services = success;
        Debug.Log("Authenticate "+success);
        if (success) {
            _local.LoadCloudSaveGame();
            Debug.Log("Authenticated: "+Social.localUser.authenticated+", ID: "+Social.localUser.id+", userName: "+Social.localUser.userName+", State: "+
                Social.localUser.state);
            // Local player is authenticated
        }
        else _local.ServiceInitializeCompleted = true;
    }
}
