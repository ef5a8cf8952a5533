/*
 * Hierarchy helpers: find objects by path or by name under a root, destroy every child, set the
 * layer of a whole hierarchy, scale and speed up the particle systems of an effect, and tell
 * whether one object is the other or under it.
 */
using UnityEngine;

public static class GameObjectHelper
{
    /// <summary>
    /// With includeInactive the first path segment must name an active root object; the rest is
    /// looked up under it with Transform.Find, which also reaches inactive children.
    /// </summary>
    public static GameObject Find(string path, bool includeInactive)
    {
        if (string.IsNullOrEmpty(path))
            return null;

        if (!includeInactive)
            return GameObject.Find(path);

        string trimmed = path.TrimStart('/');
        int index = trimmed.IndexOf('/');
        if (index == -1)
            return GameObject.Find(trimmed);

        GameObject root = GameObject.Find(trimmed.Substring(0, index));
        if (root == null)
            return null;

        Transform t = root.transform.Find(trimmed.Substring(index + 1));
        return t != null ? t.gameObject : null;
    }

    /// <summary>
    /// Depth first among the descendants of root (not root itself); only the direct children when
    /// recursive is false. Inactive children are searched too.
    /// </summary>
    public static GameObject FindChildByName(GameObject root, string name, bool recursive = true)
    {
        if (root == null || string.IsNullOrEmpty(name))
            return null;

        Transform parent = root.transform;
        for (int i = 0, cc = parent.childCount; i < cc; i++)
        {
            GameObject child = parent.GetChild(i).gameObject;
            if (child.name == name)
                return child;

            if (recursive)
            {
                GameObject found = FindChildByName(child, name, true);
                if (found != null)
                    return found;
            }
        }
        return null;
    }

    // Children are destroyed at the end of the frame, as GameObject.Destroy does.
    public static void DestroyAllChildGameObject(GameObject obj)
    {
        if (obj == null)
            return;

        Transform parent = obj.transform;
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject.Destroy(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Particles do not follow the transform's scale, so their start size and speed are scaled.
    /// </summary>
    public static void SetParticleScale(GameObject obj, float scale)
    {
        if (obj == null)
            return;

        foreach (ParticleSystem particle in obj.GetComponentsInChildren<ParticleSystem>(true))
        {
            particle.startSize *= scale;
            particle.startSpeed *= scale;
        }
    }

    public static void SetParticleSpeed(GameObject obj, float speed)
    {
        if (obj == null)
            return;

        foreach (ParticleSystem particle in obj.GetComponentsInChildren<ParticleSystem>(true))
        {
            particle.playbackSpeed = speed;
        }
    }

    public static void ChangeLayer(GameObject obj, int layer)
    {
        if (obj == null)
            return;

        obj.layer = layer;
        Transform parent = obj.transform;
        for (int i = 0, cc = parent.childCount; i < cc; i++)
        {
            ChangeLayer(parent.GetChild(i).gameObject, layer);
        }
    }

    // An effect renders with its owner, so its whole hierarchy takes the layer.
    public static void ChangeFxLayer(GameObject effect, int layer)
    {
        ChangeLayer(effect, layer);
    }

    // True when b is a or lies under a.
    public static bool IsContain(GameObject a, GameObject b)
    {
        if (a == null || b == null)
            return false;

        Transform target = a.transform;
        for (Transform t = b.transform; t != null; t = t.parent)
        {
            if (t == target)
                return true;
        }
        return false;
    }
}
