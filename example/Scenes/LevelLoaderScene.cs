using UnityEngine;

/// <summary>The scene LevelLoader: a progress label and a hint while Globals.NextLevelName loads.</summary>
public static class LevelLoaderScene
{
	public static void Build()
	{
		GameObject root = B.Obj("LevelLoader");
		B.Add<LevelLoader>(root, l =>
		{
			l.ProgressLabel = B.Label(root.transform, "Progress");
			l.Hint = B.Label(root.transform, "Hint");
			l.HintTexts = new[] { "停下来才能加油.", "晚上打开车灯.", "用消防栓加水." };
			l.FntCache = B.Obj("FntCache", root.transform);
			l.LoadingLight = B.Child<Light>(root.transform, "LoadingLight");
		});
	}
}
