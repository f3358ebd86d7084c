using UnityEngine;

/// <summary>
/// The menu's first sheet. gbFirstTime stays true until it has been shown once in this run.
/// </summary>
public class WelcomeSheet : MenuSheet
{
	public static bool gbFirstTime = true;
	public MenuSheet ExitGame;

	public override void OnFadeInCompleted()
	{
		base.OnFadeInCompleted();
		gbFirstTime = false;
	}

	public void OnExitGame()
	{
		_manager.ActivateSheet(ExitGame, true);
	}
}
