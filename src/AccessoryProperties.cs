/*
 * Describes one accessory and ties its ownership to the local player's item list, which it looks
 * up on first use; ID 0 always counts as owned.
 */
using UnityEngine;

public class AccessoryProperties : MonoBehaviour
{
	public AccessoryType Type;
	public string Name;
	public int ID = -1;
	public string IAPId;
	public int Price;
	
	private LocalPlayer _local;
	
	public int UnlockValue
	{
		get { return 0; }
	}
	
	public bool Owned
	{
		get 
		{
			if (_local == null)
			{
				_local = LocalPlayer.Instance();
			}
			
			return ID == 0 || _local.IsItem(ID);
		}
		set 
		{
			if (_local == null)
			{
				_local = LocalPlayer.Instance();
			}	
			
			// Setting Owned does nothing for IDs of zero or below, so the default item cannot be
			// removed.
			if (ID > 0)
			{
				if (value)
				{
					_local.AddItem(ID);
				}
				else
				{
					_local.RemoveItem(ID);
				}
			}
		}
	}
	
	public void Show(bool show)
	{
		gameObject.SetActive(show);
	}
}
