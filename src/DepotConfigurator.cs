using UnityEngine;

/// <summary>
/// The fire depot behind the menu: shows the model of each depot mod the player owns (Mods[i] has a
/// Tag with the mod's ID) and plays the depot's sounds at the effects volume.
/// </summary>
public class DepotConfigurator : MonoBehaviour
{
	public GameObject[] Mods;
	public AudioSource[] Sounds;

	public void SetProperties(DepotProperties[] mods)
	{
		foreach (GameObject go in Mods)
		{
			int id = go.GetComponent<Tag>().IntValue;
			DepotProperties p = System.Array.Find(mods, m => m.ID == id);
			go.SetActive(p != null && p.Owned);
		}
	}

	public void SetSoundVolume(float volume)
	{
		foreach (AudioSource s in Sounds)
			s.volume = volume;
	}
}
