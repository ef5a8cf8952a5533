/*
 * Strips a floor object down to its "Root" child, then static-batches each child of Root that has
 * more than two children and is not named "DynamicObject". The static UseFloorMerge switch turns
 * the whole pass off.
 */
using UnityEngine;

public static class FloorMerge
{
    const string DynamicObjectName = "DynamicObject";
    const string RootName = "Root";
    public static bool UseFloorMerge = true;

    private static void MergeNode(GameObject obj)
    {
        // Nodes with two or fewer children, and the node named by DynamicObjectName, are left
        // unbatched so they can still move.
        bool shouldMerge = obj.name != DynamicObjectName && obj.transform.childCount > 2;
        if (!shouldMerge)
        {
            return;
        }
        StaticBatchingUtility.Combine(obj);
    }

    public static void Merge(GameObject floorObj)
    {
        if(!UseFloorMerge)
        {
            return;
        }
        int childCount = floorObj.transform.childCount;
        // Every direct child except the one named RootName is destroyed; Root itself is then found
        // by a recursive name search.
        for (int j = childCount - 1; j >= 0; j--)
        {
            GameObject sceneNode = floorObj.transform.GetChild(j).gameObject;
            if (sceneNode.name != RootName)
            {
                GameObject.Destroy(sceneNode);
            }
        }
        
        GameObject Root = GameObjectHelper.FindChildByName(floorObj, RootName, true);
        if (Root != null)
        {
            int cc = Root.transform.childCount;
            for (int i = 0; i < cc; i++)
            {
                var node = Root.transform.GetChild(i).gameObject;
                MergeNode(node);
            }
        }
    }
}
