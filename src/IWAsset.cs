using UnityEngine;

/// <summary>
/// Something placed in a cell. Its trigger tells OnPlayer when the player's vehicle drives in or out.
/// </summary>
public class IWAsset : MonoBehaviour
{
	public IWAssetData Data;

	protected IWGameManager Game { get { return GameManager.Instance() as IWGameManager; } }

	void OnTriggerEnter(Collider other)
	{
		if (IsPlayer(other)) OnPlayer(true);
	}

	void OnTriggerExit(Collider other)
	{
		if (IsPlayer(other)) OnPlayer(false);
	}

	static bool IsPlayer(Collider other)
	{
		Rigidbody body = other.attachedRigidbody;
		return body != null && body.GetComponent<IWPlayer>() != null;
	}

	protected virtual void OnPlayer(bool entered)
	{
	}
}
