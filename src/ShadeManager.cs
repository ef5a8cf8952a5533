/*
 * Moves actors to the Shade (spotlight) layer during a show time and back afterwards, and shows the
 * darkening overlay while any shade is open. BeginShade calls nest: the actors are restored and the
 * overlay hidden when the last EndShade closes them, or at once on Reset. Effects follow their
 * caster to its layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShadeManager
{
    // Each actor moved to the Shade layer, with the layer it had before.
    Dictionary<GameObject, int> movedActors = new Dictionary<GameObject, int>();
    int shadeCount = 0;

    public void BeginShade(GameObject actor, ShadeControl control)
    {
        BringFront(actor);
        ++shadeCount;
        if (control != null)
        {
            control.Show(true);
        }
    }

    public void BringFront(GameObject actor)
    {
        if (actor == null)
            return;

        if (!movedActors.ContainsKey(actor))
        {
            movedActors.Add(actor, actor.layer);
        }
        SetActorLayer(actor, (int)LAYER_ID.Shade);
    }

    public void ShadeActor(GameObject actor)
    {
        if (actor == null)
            return;

        movedActors.Remove(actor);
        SetActorLayer(actor, (int)LAYER_ID.Default);
    }

    public void EndShade(ShadeControl control)
    {
        if (shadeCount > 0)
        {
            --shadeCount;
        }
        if (shadeCount == 0)
        {
            Reset(control);
        }
    }

    public void Reset(ShadeControl control)
    {
        foreach (KeyValuePair<GameObject, int> it in movedActors)
        {
            // Actors destroyed during the shade are skipped.
            if (it.Key != null)
            {
                SetActorLayer(it.Key, it.Value);
            }
        }
        movedActors.Clear();
        shadeCount = 0;

        if (control != null)
        {
            control.Show(false);
        }
    }

    void SetActorLayer(GameObject actor, int layer)
    {
        GameObjectHelper.ChangeLayer(actor, layer);
        if (EntityEffectManager.Ins != null)
        {
            EntityEffectManager.Ins.SyncEffectsLayerWithCaster(actor);
        }
    }
}
