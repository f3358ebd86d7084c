/*
 * As the sheet fades in, the menu music fades out over one second and the depot sound is muted;
 * the Levelloader scene loads once the fade-in completes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevelSheet : MenuSheet {
  public TweenVolume MenuVolume;
  public DepotConfigurator DepConf;

  public override void OnFadeInCompleted() {
    base.OnFadeInCompleted();
    SceneManager.LoadScene("Levelloader");
  }

  public override void OnFadeInStarted() {
    base.OnFadeInStarted();
    MenuVolume.duration = 1f;
    MenuVolume.PlayReverse();
    DepConf.SetSoundVolume(0f);
  }
}
