/*
 * Per-actor attributes on the actor's root, filled by ActorManager.AddActor.
 */
using UnityEngine;

public class ActorAttr : MonoBehaviour
{
    public int camp;
    public int actorTypeId;
    public int actorId;
    // Order among the actors of one camp; ActorManager picks the lowest.
    public int sequence;
    // Height of the hp bar above the actor's origin; floating numbers start there.
    public float hpBarHeight;
    public bool alive = true;
}
