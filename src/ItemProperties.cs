using UnityEngine;

/// <summary>
/// A part sold in the garage or the depot. Parts are owned through LocalPlayer's items; ID 0 is the
/// fitted default and counts as owned without a record.
/// </summary>
public class ItemProperties : MonoBehaviour
{
	public int ID;
	public string Name;
	public string IAPId;
	public int Price;
	public int UnlockValue;
	public string SpriteName;

	public bool Owned
	{
		get { return ID == 0 || LocalPlayer.Instance().IsItem(ID); }
		set
		{
			if (ID <= 0) return;
			if (value) LocalPlayer.Instance().AddItem(ID);
			else LocalPlayer.Instance().RemoveItem(ID);
		}
	}
}
