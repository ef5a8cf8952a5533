/*
 * Drives one actor from a NavMeshAgent, an Animator and an optional Animation, after Init has
 * supplied them and found the weapon, body and renderer children. Walking goes through StartWalk
 * and StopWalk, and SetWalkEnable and SetFrozenByShowTime share one rule for whether the agent may
 * move. A paused velocity is saved and later restored. Each Update may tilt the body to the nav
 * mesh slope, swing the weapon or body toward a spell target set by SetSpellTarget, drive an aim
 * layer, carry the actor with a bound object, and ease the weapon back to rest. SyncPosition and
 * PlayPosition share lastPosition for recording and replay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Action = System.Action;

public class ActorControl : MonoBehaviour {

	const float DEFAULT_WEAPON_ANGLE = 1f;
	/// <summary>
	/// Eye height used when SetSpellTarget cannot find the named source point.
	/// </summary>
	const float DEFAULT_EYE_HEIGHT = 1f;
	/// <summary>
	/// Largest distance NavMesh.SamplePosition may search from each probe point when tilting on
	/// slopes.
	/// </summary>
	const float SAMPLE_RANGE = 5f;
	/// <summary>
	/// Compared against a squared distance, so positions count as different only when more than
	/// about 0.32 units apart.
	/// </summary>
	const float EPSILON = 0.1f;

    private NavMeshAgent agent = null;
    private Animator animatorCtl = null;
    private Animation animationShow = null;
    private bool walkEnable = false;
	private bool frozenByShowTime = false;
    /// <summary>
    /// Nesting count of dazed states; it has no floor, so extra decrements make it negative.
    /// </summary>
    private int dazedCount = 0;

    //actor state attribute
    private ActorAttr attribute = null;

    //look-at target attribute
    private Vector3 velocityBeforePause = Vector3.zero;
    /// <summary>
    /// Vertical offset from lookAtBodyTransform up to the aiming source point, added before
    /// measuring the aim elevation.
    /// </summary>
    private float lookAtEyeHeight = 0;
    /// <summary>
    /// The transform that is turned toward the spell target: the weapon child if Init found one,
    /// otherwise the actor itself.
    /// </summary>
    private Transform lookAtBodyTransform = null;
    private Transform lookAtTargetTransform = null;
    private Transform lookAtTargetBodyTransform = null;
    /// <summary>
    /// Squared horizontal offset of the target's aim point from the target's own position; Update
    /// compares against it to choose an aim point.
    /// </summary>
    private float lookAtStableDist = 0f;
    /// <summary>
    /// Divisor for the animator speed while walking, e.g. actorSpeed 3 and runAnimSpeed 1.5 play
    /// the walk at speed 2.
    /// </summary>
    private float runAnimSpeed = 1f;
	private float actorSpeed = 1f;

    //extra animator layer for aim (eg: additional wrist rotation)
    private int aimAnimatorLayer = -1;
    private float aimOrgAngle = 0;
    private float aimAddAngle = 0;

    //when this actor is following some one
    private ActorAttr targetAttribute = null;

    /// <summary>
    /// Id reported by SyncPosition.
    /// </summary>
    private int actorId = 0;
    /// <summary>
    /// Position last reported by SyncPosition or applied by PlayPosition.
    /// </summary>
    public Vector3 lastPosition = Vector3.zero;

    private int poseSequence = 0;
    private GameObject body = null;

    //========= position binding ========
    private bool isPositionBinding = false;
    /// <summary>
    /// Object whose movement is copied onto this actor each frame while binding is on.
    /// </summary>
    private GameObject positionBindingObj = null;
    private Vector3 positionBindingLastPos = Vector3.zero;
    //=================================

    //=========== lean to terrain vertical =========
    private bool leanBodyByTerrain = false;

	/// <summary>
	/// While set, walking uses a fixed speed of 1 and a fast turn rate instead of actorSpeed.
	/// </summary>
	private bool holdAndTurn = false;

	private bool walking = false;

	private GameObject weaponObject = null;
	private Quaternion weaponOriginal = Quaternion.identity;
	private Quaternion weaponCurrent = Quaternion.identity;
	/// <summary>
	/// Lerp factor from weaponCurrent to weaponOriginal; 1 means no easing is in progress.
	/// </summary>
	private float weaponAngle = DEFAULT_WEAPON_ANGLE;

	/// <summary>
	/// Filled once in Init, inactive children included, so renderers added later are not affected
	/// by SetRenderVisible.
	/// </summary>
	private List<Renderer> bodyRenderer = new List<Renderer>();
    
    //==============================================

    //method to make this actor look at(rotate its body) to a target
    public void LookAtTarget(GameObject target) {
		GameObject actorBody = gameObject;

		if (null != weaponObject) {
			actorBody = weaponObject;
			weaponAngle = DEFAULT_WEAPON_ANGLE;
		}

		Vector3 targetPos = target.transform.position;

		// Keeps the turn horizontal unless the actor leans with the terrain.
		if (!leanBodyByTerrain) {
			targetPos.y = actorBody.transform.position.y;
		}

		actorBody.transform.LookAt(targetPos);
    }

	/// <summary>
	/// Records the current weapon rotation as the easing start; Update then returns it to
	/// weaponOriginal in 20 frames, 0.05 per frame.
	/// </summary>
	private void ResetWeaponRotation() {
		if (weaponObject) {
			weaponAngle = 0f;
			weaponCurrent = weaponObject.transform.localRotation;
		}
	}

	// reset back to original angle
	public void LeaveBattleState() {
		ResetWeaponRotation();
	}
    
    public int AddDazedState(){
        dazedCount++;
        return dazedCount;
    }

    public int DecDazedState(){
        dazedCount--;
        return dazedCount;
    }

    public void SetRunAnimSpeed(float value) {
		this.runAnimSpeed = value;
	}

    public Animator GetAnimator() {
        return animatorCtl;
    }

    /// <summary>
    /// Must run before Update or the walk methods, because they rely on agent, body and
    /// weaponObject found here.
    /// </summary>
    public void Init(int _actorId, NavMeshAgent _agent, Animator _ani, Animation _animationShow, bool _leanBodyByTerrain) {
        agent = _agent;
        actorId = _actorId;
        animatorCtl = _ani;
        animationShow = _animationShow;
        leanBodyByTerrain = _leanBodyByTerrain;

        attribute = gameObject.GetComponent<ActorAttr>();

        lookAtBodyTransform = transform;

		weaponObject =  GameObjectHelper.FindChildByName(gameObject, "p_main", true);
		if (null != weaponObject) {
			lookAtBodyTransform = weaponObject.transform;
			weaponOriginal = weaponObject.transform.localRotation;
		}

        body = GameObjectHelper.FindChildByName(gameObject, "BODY", true);

		Renderer[] renderList = gameObject.GetComponentsInChildren<Renderer>(true);
		if (null != renderList && renderList.Length > 0) {
			bodyRenderer.AddRange(renderList);
		}
    }

	/// <summary>
	/// The agent may move only when walking is enabled and no show-time freeze is active.
	/// </summary>
	bool _isNavAgentShouldEnable()
	{
		return walkEnable && !frozenByShowTime;
	}

    public bool GetNavWalkEnable() {
        if(agent != null) {
            return _isNavAgentShouldEnable();
        }
        return false;
    }

    /// <summary>
    /// The agent speed is set only when movement is allowed; the animator still switches to walking
    /// either way.
    /// </summary>
    public void StartWalk(Vector3 pos) {
        if(agent != null) {
			if (_isNavAgentShouldEnable()) {
				if (!holdAndTurn) {
					agent.speed = actorSpeed;
				}
				else {
					agent.speed = 1f;
					agent.angularSpeed = 720f;
				}
			}

            bool sensorOn = agent.enabled;
            // The agent is switched on briefly so destination and Resume can be applied, then
            // restored to its previous state.
            if (!sensorOn) {
                agent.enabled = true;
            }

            // The destination is given to the agent only in record mode.
            if(GameMode.IsRecordMode()) {
                agent.destination = pos;
                agent.Resume();
            }
            agent.enabled = sensorOn;
        }

        // The walk animation plays at the actor speed relative to runAnimSpeed, except in
        // hold-and-turn mode where it stays at 1.
        if (animatorCtl != null) {
			walking = true;
            animatorCtl.SetInteger("speed", 1);
			if (!holdAndTurn) {
				animatorCtl.speed = actorSpeed / runAnimSpeed;
			}
			else {
				animatorCtl.speed = 1f;
			}
        }
    }
    
    public void StopWalk() {
        if(agent != null) {
            bool sensorOn = agent.enabled;
            if (!sensorOn) {
                agent.enabled = true;
            }
            if(GameMode.IsRecordMode()) {
                agent.velocity = Vector3.zero;
                agent.Stop();

                //also clear velocity causset by paused flag
                velocityBeforePause = Vector3.zero;
            }
            agent.enabled = sensorOn;
        }

        if (animatorCtl != null) {
            animatorCtl.SetInteger("speed", 0);
			animatorCtl.speed = 1f;
            walking = false;
        }
    }
    
    public bool IsWalking() {
        return walking;
    }

    //assume navagent already enabled before calling this function
    void _syncNavAgentStatus() {
        if (agent != null) {
            if (_isNavAgentShouldEnable()) {
                agent.speed = holdAndTurn ? 1f : this.actorSpeed;
                agent.velocity = velocityBeforePause;
            } else {
                velocityBeforePause = agent.velocity;
                agent.speed = 0f;
                agent.velocity = Vector3.zero;
            }
        }
    }

    public void SetWalkEnable(bool enable) {
        walkEnable = enable;
		// The sync needs the agent enabled, so enabling comes before it and disabling after; agent
		// must already be set by Init.
		if (enable) agent.enabled = true;
		_syncNavAgentStatus ();
        agent.enabled = enable;
    }

	public void SetFrozenByShowTime(bool paused) {
		this.frozenByShowTime = paused;
		// Unlike SetWalkEnable, this leaves agent.enabled as it is.
		_syncNavAgentStatus ();
	}

    public bool IsFrozenByShowTime() {
        return frozenByShowTime;
    }

	public void ChangeRadius(float radius)
	{
		this.agent.radius = radius;
	}

	public void SetRunSpeed(float speed) {
		this.actorSpeed = speed;
	}

    public void SetSpellTarget(int targetId, string sourcePointName, string targetPointName, int aimAimLayer, float orgAngle, float addAngle) {
        // Looks up the target; when it is missing, the previous target settings stay in place.
        GameObject lookAtTarget = ActorManager.Ins.GetActor(targetId);
        if (null == lookAtTarget) {
            Debug.LogWarning("null for SetSpellTarget");
            return;
        }

        lookAtTargetBodyTransform = lookAtTarget.transform;

        //=== determine look-at point of target
        GameObject lookAtPointObj = GameObjectHelper.FindChildByName(lookAtTarget, targetPointName, true);
        if (null != lookAtPointObj) {
            lookAtTargetTransform = lookAtPointObj.transform;
        } else {
            lookAtTargetTransform = lookAtTargetBodyTransform;
        }

        //==== determine look-at point of actor
        GameObject lookFromPointObj = GameObjectHelper.FindChildByName(gameObject, sourcePointName, true);
        if (null != lookFromPointObj) {
            // Eye height is measured from the turned transform, which may be the weapon rather
            // than the actor root.
            lookAtEyeHeight = lookFromPointObj.transform.position.y - lookAtBodyTransform.position.y;
        } else {
            lookAtEyeHeight = DEFAULT_EYE_HEIGHT;
        }

        //=== determine the distance between look-at vectors of source and target
        Vector3 targetVec = lookAtTargetTransform.position - lookAtTargetBodyTransform.position;
        targetVec.y = 0;
        lookAtStableDist = targetVec.sqrMagnitude;

        targetAttribute = lookAtTarget.gameObject.GetComponent<ActorAttr>();

        //=== extra animator layer for aim
        if (aimAimLayer > 0) {
            aimAnimatorLayer = aimAimLayer;
            aimOrgAngle = orgAngle;
            aimAddAngle = addAngle;
        }
    }

    /// <summary>
    /// targetAttribute is kept, but Update stops aiming because lookAtTargetTransform is null.
    /// </summary>
    public void ClearSpellTarget() {
        lookAtEyeHeight = DEFAULT_EYE_HEIGHT;
        lookAtTargetTransform = null;
        lookAtTargetBodyTransform = null;
        lookAtStableDist = 0;
        aimAnimatorLayer = -1;
        aimOrgAngle = 0f;
        aimAddAngle = 0f;
    }

    public int GetPoseSequence() {
        return poseSequence;
    }

    /// <summary>
    /// Pre-increments, so the first call returns 1.
    /// </summary>
    public int IncreasePoseSequence() {
        return ++poseSequence;
    }

	public void SetHoldAndTurn(bool val) {
		this.holdAndTurn = val;
	}

    void Update() {

        // Tilts only while the agent is moving; body comes from Init and must exist when leaning
        // is enabled.
        if(leanBodyByTerrain && null != agent && agent.velocity != Vector3.zero) {
            Vector3 frontVec = body.transform.forward;
            Vector3 position = body.transform.position;

            NavMeshHit frontHit;
            NavMeshHit backHit;

            // Probes one unit in front of and behind the body, since forward has length 1; if
            // either probe misses the mesh the tilt is skipped.
            if(NavMesh.SamplePosition(position + frontVec, out frontHit, SAMPLE_RANGE, NavMesh.AllAreas)
                && NavMesh.SamplePosition(position - frontVec, out backHit, SAMPLE_RANGE, NavMesh.AllAreas)) {

                Vector3  slope =  frontHit.position - backHit.position;

                // Pitches the body to face along the line between the two ground points.
                body.transform.LookAt(position + slope);
            }
        }

        if(null != lookAtTargetTransform
           && null != lookAtBodyTransform
           && null != attribute
           && attribute.alive
           && null != targetAttribute
           && targetAttribute.alive) {
            
            //=== determine the direction of swing vector
            Vector3 swingVec = lookAtBodyTransform.position - lookAtTargetBodyTransform.position;
            swingVec.y = 0;
            Vector3 lookDir;
            // Farther out than the target point's offset, the actor aims at that point; closer in,
            // it aims at the target's centre so the heading stays steady near the target.
            if(swingVec.sqrMagnitude > lookAtStableDist) {
                //if (outer than border) swing source direction
                lookDir = lookAtTargetTransform.position - lookAtBodyTransform.position;
            } else {
                //else (inner than border) swing target center direction
                lookDir = lookAtTargetBodyTransform.position - lookAtBodyTransform.position;
            }
            
            //==== actually swing body (arm)
            lookDir.y = 0;
			lookDir.Normalize();
            lookAtBodyTransform.LookAt(lookAtBodyTransform.position + lookDir);
            
            if (animatorCtl != null && aimAnimatorLayer > 0 && animatorCtl.layerCount > aimAnimatorLayer) {
                Vector3 aimBeginVector = lookAtBodyTransform.position;
                aimBeginVector.y += lookAtEyeHeight;
                Vector3 aimEndVector = lookAtTargetTransform.position - aimBeginVector;
                aimEndVector.Normalize();
                // Elevation of the aim in degrees, from the arcsine of the unit vector's height.
                float currentAngle = Mathf.Asin(aimEndVector.y) * Mathf.Rad2Deg;
                // Maps the angle onto layer weight, e.g. orgAngle -10, addAngle 30 and an angle of
                // 5 give (5 + 10) / 30 = 0.5.
                animatorCtl.SetLayerWeight(aimAnimatorLayer, Mathf.Clamp01((currentAngle - aimOrgAngle) / aimAddAngle));
            }
			// Keeps the weapon from easing back while the actor is aiming.
			weaponAngle = DEFAULT_WEAPON_ANGLE;
           
        }

        if(isPositionBinding) {
            // Moves the actor by the bound object's movement since the last frame, not to its
            // position.
            Vector3 trans = positionBindingObj.transform.position - positionBindingLastPos;
            gameObject.transform.Translate(trans, Space.World);
            positionBindingLastPos = positionBindingObj.transform.position;
        }

		if (weaponObject && weaponAngle != DEFAULT_WEAPON_ANGLE) {
			weaponAngle += 0.05f;
			if (weaponAngle >= DEFAULT_WEAPON_ANGLE) {
				weaponAngle = DEFAULT_WEAPON_ANGLE;
			}

			weaponObject.transform.localRotation = Quaternion.Lerp(weaponCurrent, weaponOriginal, weaponAngle);
		}
    }

	/// <summary>
	/// E.g. a move of 0.3 units gives 0.09, which is not reported.
	/// </summary>
	public bool NotEqual(Vector3 a, Vector3 b) {
		return (a - b).sqrMagnitude > EPSILON;
	}

    /// <summary>
    /// Reports a position only after a large enough move, and updates lastPosition so the same move
    /// is not reported twice.
    /// </summary>
    public bool SyncPosition(out int id, out Vector3 pos) {

        if (NotEqual(transform.position, lastPosition)) {
            lastPosition = transform.position;
            id = this.actorId;
            pos = lastPosition;
            return true;
        } else {
            id = 0;
            pos = Vector3.zero;
            return false;
        }
    }

    /// <summary>
    /// The id is not used; updating lastPosition keeps the replayed position from being reported
    /// again by SyncPosition.
    /// </summary>
    public void PlayPosition(int id, Vector3 pos) {
        lastPosition = pos;
        transform.position = pos;
    }

	public void SetActive(bool val) {
		gameObject.SetActive (val);
	}

	public void SetRenderVisible(bool val) {
		foreach (var renderItem in bodyRenderer) {
			renderItem.enabled = val;
		}
	}

    /// <summary>
    /// The trigger is looked up even when unbinding; if it is not found, the binding state stays
    /// unchanged.
    /// </summary>
    public void SetPositionBinding(bool isBinding, string triggerName) {

        GameObject triggerObj = GameObjectHelper.Find(triggerName, true);
        if(triggerObj == null) {
            Debug.LogError("SetPositionBinding:  Can't find Trigger GameObject:" + triggerName);
            return;
        }

        isPositionBinding = isBinding;
        positionBindingObj = triggerObj;
        positionBindingLastPos = triggerObj.transform.position;
    }

	/// <summary>
	/// Plays the show-begin clip for zoom in and the show-end clip for zoom out; nothing happens
	/// without an Animation.
	/// </summary>
	public void ZoomInOut(bool zoomIn){
        if(null == animationShow){
            return;
        }
		if (zoomIn) {
			AnimationClip clip = animationShow.GetClip("Actor_Show_Begin");
			animationShow.clip = clip;
		} else {
			AnimationClip clip = animationShow.GetClip("Actor_Show_End");
			animationShow.clip = clip;
		}
		animationShow.Play ();
	}    

    /// <summary>
    /// Toggles the body and an optional direct GROUND child, unlike SetRenderVisible, which only
    /// switches the renderers.
    /// </summary>
    public void SetVisible(bool visible) {
        body.SetActive(visible);

        GameObject ground = GameObjectHelper.FindChildByName(gameObject, "GROUND", false);
        if (ground != null) {
            ground.SetActive(visible);
        }
    }

    public float agentRadius {
        get {
            return agent.radius;
        }
    }

    public void SetWalkableMask(int layer) {
        agent.walkableMask = layer;
    }

    public int GetWalkableMask() {
        return agent.walkableMask;
    }

    /// <summary>
    /// Returns the world rotation as Euler angles in degrees.
    /// </summary>
    public Vector3 GetRotation() {
		return gameObject.transform.rotation.eulerAngles;
	}
}
