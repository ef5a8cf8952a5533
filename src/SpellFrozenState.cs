/*
 * Holds speed multipliers for animators and particles, both 1 by default.
 */
using UnityEngine;

public class SpellFrozenState : MonoBehaviour 
{
	public float animatorSpeed = 1.0f;
	public float particleSpeed = 1.0f;
}
