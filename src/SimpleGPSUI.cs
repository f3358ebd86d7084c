using UnityEngine;

/// <summary>
/// The GPS: the active fires with their route distances and the new depot items; choosing a fire,
/// the depot or fuel routes there.
/// </summary>
public class SimpleGPSUI : MonoBehaviour
{
	public UIGrid Grid;
	public GameObject FireItemPrefab;
	public UILabel ItemsLbl;

	IWGameManager Game { get { return GameManager.Instance() as IWGameManager; } }

	public void Show(FireObjectData[] fires, int newItems)
	{
		gameObject.SetActive(true);
		foreach (Transform t in Grid.GetChildList()) DestroyImmediate(t.gameObject);
		foreach (FireObjectData fod in fires)
		{
			GameObject item = NGUITools.AddChild(Grid.gameObject, FireItemPrefab);
			item.GetComponent<Tag>().ObjectValue = fod;
			item.GetComponentInChildren<UILabel>().text = fod.Name + " " + fod.LastGPSDistance + "千米";
		}
		Grid.Reposition();
		ItemsLbl.text = newItems > 0 ? newItems + " 新物品" : string.Empty;
	}

	public void OnFire()
	{
		gameObject.SetActive(false);
		Game.OnNavigateToFire(UIButton.current.GetComponent<Tag>().ObjectValue as FireObjectData);
	}

	public void OnDepot()
	{
		gameObject.SetActive(false);
		Game.OnNavigateToDepot();
	}

	public void OnFuel()
	{
		gameObject.SetActive(false);
		Game.OnNavigateToFuel();
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}
}
