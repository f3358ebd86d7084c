/*
 * Extends NPCMovement so an NPC moves and animates only while it is both visible and not
 * suspended. The animator is re-enabled from that pair each time either one changes, and dead NPCs
 * ignore these calls.
 */
using UnityEngine;

public class IWNPCMovement : NPCMovement
{
	protected IWNPCTarget _prevTarget;
	protected bool _suspended;
	/// <summary>
	/// _visible starts false, so nothing updates until SetVisible(true) is called.
	/// </summary>
	protected bool _visible;

	public IWNPCTarget PrevTarget
	{
		get { return _prevTarget; }
		set { _prevTarget = value; }
	}

	protected override void Update()
	{
		if (!IsEnabled())
			return ;

		if (_dead)
			return ;

		base.Update();
	}

	public void Suspend()
	{
		if (_dead)
			return ;

		_suspended = true;
		_animator.enabled = IsEnabled();
	}

	public void Resume()
	{
		if (_dead)
			return ;

		_suspended = false;
		Animator.enabled = IsEnabled();
	}

	public void SetVisible(bool vis)
	{
		if (_dead)
			return ;

		_visible = vis;
		_animator.enabled = IsEnabled();
	}

	private bool IsEnabled()
	{
		return !_suspended && _visible;
	}

	public override void SetDead(bool dead)
	{
		base.SetDead(dead);
		// Reviving an NPC also clears any suspension.
		if (!dead)
			Resume();
	}
}
