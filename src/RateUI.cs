/*
 * Shows a rating prompt that offers five times adValue as a reward (adValue 20 gives 100) and
 * fades it in with its TweenAlpha. Ok or cancel runs the caller's callback, fades the prompt out
 * and then deactivates it. The finish delegate is created once, so it can be removed after each
 * fade-out; Show clears onFinished so that a hide still in progress cannot deactivate a newly
 * shown prompt.
 */
using UnityEngine;

public class RateUI : MonoBehaviour
{
    public UILabel Description;

    private SSTools.Callback _okCallback;
    private SSTools.Callback _cancelCallback;
    private EventDelegate _onFinishedDelegate;

    private void Hide()
    {
        TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();

        if (_onFinishedDelegate == null)
        {
            _onFinishedDelegate = new EventDelegate(OnFinished);
        }
        tweenAlpha.SetOnFinished(_onFinishedDelegate);
        tweenAlpha.PlayReverse();
    }

    private void OnFinished()
    {
        TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
        tweenAlpha.RemoveOnFinished(_onFinishedDelegate);
        this.gameObject.SetActive(false);
    }

    public void OnOk()
    {
        if (_okCallback != null)
        {
            _okCallback();
        }

        Hide();
    }

    public void OnCancel()
    {
        if (_cancelCallback != null)
        {
            _cancelCallback();
        }
        Hide();
    }

    public void Show(int adValue, SSTools.Callback okCallback, SSTools.Callback cancelCallback)
    {
        Description.text = "喜欢这个游戏吗？请给我们打分，获得" +
            "金钱"+ (adValue * 5).ToString() + "!";
        _okCallback = okCallback;
        _cancelCallback = cancelCallback;
        this.gameObject.SetActive(true);
        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.onFinished.Clear();
        ta.value = 0;
        ta.PlayForward();
    }
}
