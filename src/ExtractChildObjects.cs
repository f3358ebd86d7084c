using UnityEngine;

/// <summary>A prefab wrapper whose loose objects are set free when spawned, MainObject being the vehicle.</summary>
public class ExtractChildObjects : MonoBehaviour
{
	public GameObject MainObject;
	public GameObject[] Objects;
}
