using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Drives the example host as a player would: a new game, typed commands, frames.</summary>
public static class Play
{
	public static string Folder;

	/// <summary>A first start on a new save, run to the menu's welcome sheet (the welcome message closed).</summary>
	public static void NewGame(bool beta = false)
	{
		Folder = Path.Combine(Path.GetTempPath(), "fes-test-" + System.Guid.NewGuid().ToString("N"));
		Restart(beta);
	}

	/// <summary>The program started again on the same save, run to the menu.</summary>
	public static void Restart(bool beta = false)
	{
		Host.Restart(Folder);
		Globals.Beta = beta;
		Frames(10);
		for (int i = 0; i < 300 && (MenuGameManager.Instance == null || !Sheet<WelcomeSheet>().isActiveAndEnabled || !Visible("Welcome")); i++)
			Frames(1);
		Assert.True(Visible("Welcome"));
	}

	public static bool Visible(string sheet)
	{
		MenuSheet s = MenuGameManager.Instance.SheetManager.ActiveSheet;
		return s != null && s.name == sheet && s.Objs[0].activeInHierarchy && MenuGameManager.Instance.SheetManager.Overlay.onFinished.Count == 0
			&& MenuGameManager.Instance.SheetManager.BlackOverlay.onFinished.Count == 0;
	}

	public static T Sheet<T>() where T : MenuSheet
	{
		return Object.FindObjectOfType<T>();
	}

	public static void Frames(int n)
	{
		Host.Frames(n);
		NoExceptions();
	}

	/// <summary>Runs a command; it must not report an error.</summary>
	public static string Do(string command)
	{
		string output = Host.Run(command);
		Assert.DoesNotContain("error:", output);
		NoExceptions();
		return output;
	}

	/// <summary>Presses a button that opens a sheet and waits until the sheet has faded in.</summary>
	public static void Open(string button, string sheet)
	{
		Do("press " + button);
		for (int i = 0; i < 300 && !Visible(sheet); i++) Frames(1);
		Assert.True(Visible(sheet), sheet + " did not open");
	}

	static void NoExceptions()
	{
		Assert.True(Runtime.Exceptions.Count == 0, string.Join("\n", Runtime.Exceptions));
	}

	public static string Show(string path) { return Do("show " + path); }

	/// <summary>The text of the active label at the path, or null when there is none.</summary>
	public static string Text(string path)
	{
		GameObject go = GameObject.Find(path);
		return go != null ? go.GetComponent<UILabel>().text : null;
	}

	public static UILabel Find(string path) { return Host.Find(path).GetComponent<UILabel>(); }

	/// <summary>Frames until the server's reply to the last request has been handed on.</summary>
	public static void Reply()
	{
		Frames(2);
		for (int i = 0; i < 50 && APIManager.Instance.WaitTime > 0; i++) Frames(1);
	}

	/// <summary>Frames until the notification shows the text, or fails.</summary>
	public static void Notified(string text)
	{
		for (int i = 0; i < 400; i++)
		{
			SSNotification n = Object.FindObjectOfType<SSNotification>();
			if (n.Text.gameObject.activeInHierarchy && n.Text.text == text) return;
			Frames(1);
		}
		Assert.Fail("no notification " + text);
	}

	/// <summary>A new game, driven from the garage through the controls sheet into the world, faded in.</summary>
	public static void ToWorld(bool beta = false, System.Action beforeDriving = null)
	{
		NewGame(beta);
		if (beforeDriving != null) beforeDriving();
		Drive();
	}

	/// <summary>From the menu's welcome sheet through the garage and the controls into the world, faded in.</summary>
	public static void Drive()
	{
		Open("Welcome/Panel/Next", "GarageMenu");
		Open("GarageMenu/Panel/Next", "Controls");
		Do("press Controls/Panel/Next");
		Until(() => Game != null && Game.VIM != null, "the truck is in the world", 3000);
		Until(() => !OverlayManager.Instance.IsPlaying(), "the world fades in", 200);
		Frames(45);
	}

	/// <summary>Puts the truck at a place of a cell (x, y), stopped, and lets the world follow.</summary>
	public static void Place(int x, int y, float localX, float localZ)
	{
		IWCell c = IWPlayer.Instance.Cell;
		Vector3 p = c.Transf.position + new Vector3((x - c.X) * IWCell.Size + localX, 1, (y - c.Y) * IWCell.Size + localZ);
		Do("place " + Vim.name + " " + p.x + " " + p.y + " " + p.z);
		Frames(25);
		Do("place " + Vim.name + " " + p.x + " " + p.y + " " + p.z);
		Frames(25);
	}

	public static IWGameManager Game { get { return GameManager.Instance() as IWGameManager; } }
	public static VehicleInputManager Vim { get { return Game.VIM; } }

	/// <summary>Frames until the condition holds, or fails with the message.</summary>
	public static void Until(System.Func<bool> condition, string message, int frames = 600)
	{
		for (int i = 0; i < frames && !condition(); i++) Frames(1);
		Assert.True(condition(), message);
	}

	public static LocalPlayer Local { get { return LocalPlayer.Instance(); } }
	public static GameDataProperties Data { get { return GameObject.Find("_GameData_").GetComponent<GameDataProperties>(); } }
}
