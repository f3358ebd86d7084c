/*
 * Loads the scene named in Globals.NextLevelName asynchronously while showing a random hint and a
 * progress percentage. Awake drops the resolution to 720 lines on low quality and schedules the
 * load half a second ahead. Update starts the load once that time passes and clears the name, then
 * tracks progress on the label and the loading light.
 */
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
	public UILabel ProgressLabel;
	public string[] HintTexts;
	public UILabel Hint;
	public GameObject FntCache;
    public Light LoadingLight;

    private AsyncOperation _loadOperation;
	private LocalPlayer    _local;
	private float          _loadStart;

    void Awake() {
        _local = LocalPlayer.Instance();
        if (LoadingLight) LoadingLight.intensity = 0;
		if ((_local.GameQuality == Quality.eLow) && (Screen.height >= 1080)) {
			float aspect = (float)Screen.width / (float)Screen.height;
			// Keeps the aspect ratio at 720 lines. Example: 1920x1080 gives an aspect of about
			// 1.778, so the new size is 1280x720.
			Screen.SetResolution(Mathf.RoundToInt(720.0f * aspect), 720, true);
		}
		_loadStart = Time.time + 0.5f;
        if (_local.LoadAdOnLevelLoad) {
            _local.LoadAdOnLevelLoad = false;
        }
    }

    void Start()
    {
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        if (_loadStart == 0) {
			_loadOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(Globals.NextLevelName);
            Globals.NextLevelName = null;
        }
        Hint.text = HintTexts[UnityEngine.Random.Range(0,HintTexts.Length)];
    }

    void Update() {
        if (_loadOperation != null) {
            // Progress from 0 to 1 becomes a whole percent, and the light's intensity rises with
            // it from 0.
            ProgressLabel.text =  "加载... " + Mathf.RoundToInt(_loadOperation.progress*100.0f).ToString() + "%";
            if (LoadingLight) LoadingLight.intensity = _loadOperation.progress;
        }
        else ProgressLabel.text = "加载... 0%";

        // Resetting _loadStart to 0 makes the load start only once.
        if (_loadStart > 0 && _loadStart < Time.time) {
            _loadOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(Globals.NextLevelName);
            Globals.NextLevelName = null;
            _loadStart = 0;
        }
    }

    void OnDestroy() {

    }
}
