/*
 * The graphics quality level chosen from Lua, and the scene camera's culling mask for it. The scene
 * camera draws every layer but UI (NGUI's camera draws that); no layer is kept for a higher level
 * only, so the mask is the same at every level.
 */
public static class GfxSetting
{
    static int level = 1;

    public static int fxQualityLevel
    {
        get { return level; }
    }

    public static int cullingMask
    {
        get { return ~(1 << (int)LAYER_ID.UI); }
    }

    public static void SetQualityLevel(int lv)
    {
        level = lv;
    }
}
