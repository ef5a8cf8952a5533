/*
 * Static helpers that find an actor by id through ActorManager and drive the Animator its
 * ActorControl provides. Entering and leaving the dazed state adjust a count on ActorControl and
 * set the "dazed" bool from it, replaying the pose while the count stays positive. Play is the
 * shared path: it can refuse the hurt pose, then sets the speed, starts the state and bumps the
 * actor's pose sequence.
 */
using UnityEngine;

public class PoseHelper : MonoBehaviour
{
	private const string cHurtStateName = "hurt";

	static int sIgnoreHurtTag = Animator.StringToHash("IgnoreHurt");

    public static void EnterDazed(int actorId)
	{
		GameObject actor = ActorManager.Ins.GetActor(actorId);
		if (null == actor)
		{
			Debug.LogWarning("null for EnterDazed");
			return;
		}

		ActorControl ac = actor.GetComponent<ActorControl>();
		Animator animator = ac.GetAnimator();
		if( animator == null )
		{
			return;
		}

		// The returned count decides the flag, so any value above zero keeps the actor dazed.
		int num = ac.AddDazedState();
		bool dazed = (num > 0);
		animator.SetBool("dazed", dazed);
		if (dazed)
		{
			Play(actor, "dazed", "EnterDazed");
		}
	}

    public static void LeaveDazed(int actorId)
	{
		GameObject actor = ActorManager.Ins.GetActor(actorId);
		if (null == actor)
		{
			Debug.LogWarning("null for LeaveDazed");
			return;
		}

		ActorControl ac = actor.GetComponent<ActorControl>();
		Animator animator = ac.GetAnimator();
		if( animator == null )
		{
			return;
		}

		// If the returned count is still above zero, the dazed pose is played again instead of
		// being cleared.
		int num = ac.DecDazedState();
		bool dazed = (num > 0);
		animator.SetBool("dazed", dazed);
		if (dazed)
		{
			Play(actor, "dazed", "LeaveDazed");
		}
	}

    public static void Idle(int actorId, string reason)
	{
		GameObject actor = ActorManager.Ins.GetActor(actorId);
		if (null == actor)
		{
			Debug.LogWarning("null for Idle");
			return;
		}

		Animator animator = GetAnimator(actor);
		if( animator == null )
		{
			return;
		}

		// Resets any speed factor left by Play before setting the integer "speed" parameter to 0.
		animator.speed = 1.0f;
		animator.SetInteger("speed", 0);
    }

    public static void Die(int actorId, string reason)
    {
        GameObject actor = ActorManager.Ins.GetActor(actorId);
        if (null == actor)
        {
            Debug.LogWarning("null for Die");
            return;
        }

        Play(actor, (Random.value < 0.5f) ? "die1" : "die2", reason);
    }

	/// <summary>
	/// True when the current state on layer 0, or the state it is transitioning into, carries the
	/// IgnoreHurt tag.
	/// </summary>
	static bool NeedIgnoreHurtPose(Animator animator)
	{
		if (animator.GetCurrentAnimatorStateInfo(0).tagHash == sIgnoreHurtTag) 
		{
			return true;
		}

		if (animator.IsInTransition (0)) 
		{
			if(animator.GetNextAnimatorStateInfo(0).tagHash == sIgnoreHurtTag)
			{
				return true;
			}
		}

		return false;
	}

	static public bool Play(GameObject obj, string name, string reason, bool crossFade = true, float spdFactor = 1.0f, bool forceHurt = false)
	{
		if (null == obj)
		{
			Debug.LogWarning("null for Play");
			return false;
		}

		ActorControl ac = obj.GetComponent<ActorControl>();
		if (ac == null) 
		{
			return false;
		}

		Animator animator = ac.GetAnimator();
		if( animator == null ) 
		{
			return false;
		}

		// A "hurt" request is dropped while walking or in an IgnoreHurt-tagged state unless
		// forceHurt is set; returning false tells the caller nothing played.
		if (!forceHurt && cHurtStateName.Equals (name))
		{
			if( ac.IsWalking() || NeedIgnoreHurtPose(animator) )
			{
				return false;
			}
		}

		animator.speed = spdFactor;
		if( crossFade )
		{
			animator.CrossFade (name, 0.1f, -1);
		}
		else
		{
			animator.Play (name, -1, 0);
		}

		ac.IncreasePoseSequence ();
		return true;
	}

	static Animator GetAnimator(GameObject obj)
	{
		ActorControl ac = obj.GetComponent<ActorControl>();
		return (ac != null) ? ac.GetAnimator() : null;
	}
}
