/*
 * Movement target that remembers where an IWNPCMovement came from, so an NPC with no further
 * target heads back to its previous one. It can also export its position and next-target ids as
 * IWNPCData.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IWNPCTarget : NPCMovementTarget
{
	private bool _used;
	private int _id;
	private Transform _transf;

	public Transform Transf
	{
		get
		{
			if (_transf == null)
			{
				_transf = transform;
			}
			return _transf;
		}
	}

	public bool Used
	{
		get { return _used; }
		set { _used = value; }
	}

	public int Id
	{
		get { return _id; }
		set { _id = value; }
	}

	public override NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		IWNPCMovement inpc = npc as IWNPCMovement;
		if (inpc)
		{
			NPCMovementTarget target = base.GetNextTarget(npc);
			// A null next target sends the NPC back to PrevTarget. Otherwise the target just left
			// becomes the new PrevTarget; it is null if that target is not an IWNPCTarget.
			if (target == null)
				return inpc.PrevTarget;
			inpc.PrevTarget = inpc.LastTarget as IWNPCTarget;
			return target;
		}
		else
			return base.GetNextTarget(npc);
	}

	public override void Begin(NPCMovement npc)
	{
		base.Begin(npc);
	}

	public override void Finish(NPCMovement npc)
	{
		base.Finish(npc);
	}

	public IWNPCData GetNPCData()
	{
		IWNPCData data = new IWNPCData(_id);

		// The position is taken relative to the parent and rounded to whole units; each next
		// target's Id is read through an IWNPCTarget cast.
		data.posx = Mathf.RoundToInt(Transf.localPosition.x);
		data.posy = Mathf.RoundToInt(Transf.localPosition.y);
		data.posz = Mathf.RoundToInt(Transf.localPosition.z);

		foreach (NPCMovementTarget target in NextTargets)
		{
			IWNPCTarget npct = target as IWNPCTarget;
			data.targets.Add(npct.Id);
		}

		return data;
	}
}
