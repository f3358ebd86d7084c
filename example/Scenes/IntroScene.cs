using UnityEngine;

/// <summary>The scene Intro: the title fades in and out while the store and sign-in start.</summary>
public static class IntroScene
{
	public static void Build()
	{
		GameObject root = B.Obj("Intro");
		IntroManager im = B.Add<IntroManager>(root);
		UILabel title = B.Label(root.transform, "Title", "消防世界");
		im.TitleTween = B.Add<TweenAlpha>(title.gameObject, t => { t.from = 0; t.to = 1; t.duration = 1.5f; });
		im.TitleTween.onFinished.Add(B.Call(im, "OnTitleFinished"));
		B.Button(root.transform, "Skip", im, "OnIntroFinished");
	}
}
