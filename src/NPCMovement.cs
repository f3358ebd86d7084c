using UnityEngine;

/// <summary>
/// A pedestrian walking from target to target at Speed. On reaching a target it becomes LastTarget
/// and the target names the next one.
/// </summary>
public class NPCMovement : MonoBehaviour
{
	public NPCMovementTarget Target;
	public float Speed = 1.4f;

	protected bool _dead;
	protected Animator _animator;
	NPCMovementTarget _lastTarget;

	public Animator Animator { get { return _animator; } }
	public NPCMovementTarget LastTarget { get { return _lastTarget; } }

	protected virtual void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	protected virtual void Update()
	{
		if (Target == null) return;
		Vector3 to = Target.transform.position - transform.position;
		float step = Speed * Time.deltaTime;
		if (to.magnitude > step)
		{
			transform.position += to.normalized * step;
			return;
		}
		transform.position = Target.transform.position;
		_lastTarget = Target;
		Target.Finish(this);
		Target = Target.GetNextTarget(this);
		if (Target != null) Target.Begin(this);
	}

	public virtual void SetDead(bool dead)
	{
		_dead = dead;
		_animator.enabled = !dead;
	}
}
