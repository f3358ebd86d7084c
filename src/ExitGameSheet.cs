/*
 * As the sheet fades in, the menu music fades out and the depot sound is muted; the application
 * quits once the fade-in completes.
 */
using UnityEngine;

public class ExitGameSheet : MenuSheet {
  public TweenVolume MenuVolume;
  public DepotConfigurator DepConf;

  public override void OnFadeInCompleted() {
    Debug.LogError("====OnFadeInCompleted======");
    base.OnFadeInCompleted();
    Application.Quit();
  }

  public override void OnFadeInStarted() {
    base.OnFadeInStarted();
    // Makes the reverse fade start from the current volume.
    MenuVolume.to = MenuVolume.audioSource.volume;
    MenuVolume.duration = 1f;
    MenuVolume.PlayReverse();
    DepConf.SetSoundVolume(0f);
  }
}
