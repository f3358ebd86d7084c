using UnityEngine;
using System.Collections.Generic;

/// <summary>A point pedestrians walk to; from here they go on to one of NextTargets.</summary>
public class NPCMovementTarget : MonoBehaviour
{
	public List<NPCMovementTarget> NextTargets = new List<NPCMovementTarget>();

	/// <summary>One of the next targets at random; null at a dead end.</summary>
	public virtual NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		if (NextTargets.Count == 0) return null;
		return NextTargets[Random.Range(0, NextTargets.Count)];
	}

	public virtual void Begin(NPCMovement npc)
	{
	}

	public virtual void Finish(NPCMovement npc)
	{
	}
}
