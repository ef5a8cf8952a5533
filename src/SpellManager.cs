/*
 * Scene object that spell effects are parented under, outside any actor's hierarchy. Ins is set in
 * the constructor, so it is null until the scene creates the component.
 */
using UnityEngine;

public class SpellManager : MonoBehaviour
{
    private static SpellManager instance = null;

    public static SpellManager Ins
    {
        get
        {
            return instance;
        }
    }

    private SpellManager()
    {
        instance = this;
    }
}
