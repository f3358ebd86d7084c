/// <summary>
/// The reward for a fire put out: funds earned, items unlocked, water used and the next fire with its
/// distance; a bonus ad adds the bonus to what OK pays out.
/// </summary>
public class RewardUI : UnityEngine.MonoBehaviour
{
	public UILabel FundsLbl;
	public UILabel ItemsLbl;
	public UILabel WaterLbl;
	public UILabel NextFireLbl;
	public UIButton BonusBtn;
	public UILabel BonusLbl;

	int _funds;
	SSTools.CallbackArg _ok;
	SSTools.Callback _onBonus;

	public void Show(int bonus, bool ads, int funds, int items, int water, FireObjectData next, SSTools.CallbackArg ok, SSTools.Callback onBonus)
	{
		_funds = funds;
		_ok = ok;
		_onBonus = onBonus;
		FundsLbl.text = "金钱 +" + funds;
		ItemsLbl.text = items > 0 ? items + " 新物品!" : string.Empty;
		WaterLbl.text = water + "升";
		NextFireLbl.text = next != null ? next.Name + " " + next.LastGPSDistance + "千米" : string.Empty;
		UpdateAdStatus(ads, bonus, false);
		gameObject.SetActive(true);
	}

	/// <summary>The bonus button while an ad is ready; once rewarded the bonus is added to the payout.</summary>
	public void UpdateAdStatus(bool ads, int bonus, bool rewarded)
	{
		if (rewarded) _funds += bonus;
		BonusLbl.text = rewarded ? "金钱 +" + bonus + "!" : "观看视频 $" + bonus;
		BonusBtn.isEnabled = ads && !rewarded;
		FundsLbl.text = "金钱 +" + _funds;
	}

	public void OnBonus()
	{
		if (_onBonus != null) _onBonus();
	}

	public void OnOk()
	{
		gameObject.SetActive(false);
		if (_ok != null) _ok(_funds);
	}
}
