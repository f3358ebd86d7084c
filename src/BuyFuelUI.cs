/*
 * Runs a fuel purchase dialog whose slider shows tank fill as a fraction of capacity. Show stores
 * the tank figures and callbacks, sets the slider to the current fill and fades in. Slider moves
 * refresh the labels and cannot go below that fill. Buying, ad buying and cancel fade the dialog
 * out and set a done flag that blocks further actions until the next Show.
 */
using UnityEngine;

public class BuyFuelUI : MonoBehaviour
{
	public UILabel		Liters;
	public UILabel		Price;
	public UILabel		Effectiveness;

	public UISlider		Tank;
	public UILabel		PayAdsLbl;
	
	private float		_tankCapacity;
	private float		_currentAmount;
	private float		_fuelPrice = 1.012f;
	private int			_adValue;
	private bool		_adValuesActive;
	
	private bool		_done;
	
	private SSTools.CallbackArg 	_onBuyCallback = null;
	private SSTools.CallbackArg 	_onAdsCallback = null;
	private SSTools.Callback 		_onCancelCallback = null;
	
	
	public void OnBuyMoney()
	{
		if(_done) return;
		
		float buyPercentage = Tank.value;
		float buyAmt = buyPercentage * _tankCapacity;
		// The callback gets the bought litres times 1000, rounded, regardless of price. Example:
		// capacity 50, slider 0.6 and 20 litres held give 30 litres and 30000.
		int price = Mathf.RoundToInt((buyAmt - _currentAmount) * 1000f);

		if(_onBuyCallback != null)
			_onBuyCallback(price);
		
		Hide();
	}
	
	private void OnBuyAds()
	{
		if(_done) return;

		float buyPercentage = Tank.value;
		float buyAmt = buyPercentage * _tankCapacity;
		int price = Mathf.RoundToInt((buyAmt - _currentAmount) * 1000f);
		
		// An ad purchase of nothing is ignored and keeps the dialog open.
		if( price == 0 ) return;
		
		if(_onAdsCallback != null)
			_onAdsCallback(price);
		
		Hide();
	}
	
	public void SetAdsValues()
	{
		// The first call presets the slider to what the ad value buys; the second call performs
		// the ad purchase.
		if(_adValuesActive)
		{
			OnBuyAds();
			return;
		}
		
		// Example: value 10 at price 1.012 buys about 9.88 litres, cut to the free tank space if
		// that is less.
		float buyAmt = _adValue / _fuelPrice;
		float targetAmount = _currentAmount + buyAmt;
		if(targetAmount > _tankCapacity)
		{
			targetAmount = _tankCapacity;
			buyAmt = _tankCapacity - _currentAmount;
		}
		
		Tank.value = targetAmount / _tankCapacity;
		UpdateEffectiveness(buyAmt);
		_adValuesActive = true;
	}
	
	private void Hide()
	{
		TweenAlpha alpha = 	GetComponent<TweenAlpha>();
		alpha.SetOnFinished(delegate() { gameObject.SetActive(false); });
		alpha.PlayReverse();
		_done = true;
	}
	
	public void OnBuyCancel()
	{
		if(_done) return;
		
		Hide();
		
		if(_onCancelCallback != null)
			_onCancelCallback();
	}
	
	public void Show(float tankCapacity, float currentAmount, float fuelPrice, int adValue, bool ads, SSTools.CallbackArg buyMoneyCallback,  SSTools.CallbackArg buyAdsCallback, SSTools.Callback cancelCallback)
	{
		_done = false;
		_tankCapacity = tankCapacity;
		_currentAmount = currentAmount;
		_fuelPrice = fuelPrice;
		_adValue = adValue;
		_onBuyCallback = buyMoneyCallback;
		_onAdsCallback = buyAdsCallback;
		_onCancelCallback = cancelCallback;
		_adValuesActive = false;
		
		Tank.value = _currentAmount / _tankCapacity;
		Liters.text = "0.00";
		Price.text = "0.00";
		UpdateEffectiveness(0);
		
		gameObject.SetActive(true);
		TweenAlpha alpha 	= GetComponent<TweenAlpha>();
		// Drops the deactivate handler left by Hide, so it cannot switch off the dialog after this
		// fade-in.
		alpha.onFinished.Clear();
		alpha.value 		= 0;
		alpha.PlayForward();
	}
	
	public void OnFuelAmountChanged()
	{
		float currentPercentage = UIProgressBar.current.value;
		float currentTankAmt = currentPercentage * _tankCapacity;
		float buyAmt = currentTankAmt - _currentAmount;
		
		// Snaps the slider back up, since selling fuel back is not allowed.
		if( currentTankAmt < _currentAmount )
		{
			UIProgressBar.current.value = _currentAmount / _tankCapacity;
			return;
		}
		
		UpdateEffectiveness(buyAmt);
	}
	
	private void UpdateEffectiveness(float buyamt)
	{
		Liters.text = System.Math.Round(buyamt, 2).ToString();
		Price.text = "金钱" + System.Math.Round(buyamt * _fuelPrice, 2).ToString();
		// Shows 100 for an empty tank, rising to 300 for a full one.
		Effectiveness.text = System.Math.Round(100 + (_currentAmount + buyamt) / _tankCapacity * 200, 2).ToString() + "%" ;	
	}
}
