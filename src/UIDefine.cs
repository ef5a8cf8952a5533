/*
 * Holds string constants for UI resources. These are runtime prefab paths without extensions,
 * editor prefab asset paths, atlas and sprite names, and font locations. Callers pass them to
 * loaders as they are, so a renamed or moved asset must be updated here too.
 */
using UnityEngine;

/// <summary>
/// 所有UI路径用GameDefine服务器上的数据处理逻辑来控制,逻辑过程禁止硬编码赋值
/// </summary>
public static class UIDefine
{
    ///////////////////////////////////////////////////////////
    // 常用预设
    public const string BLOOD_PREFAB = "UILayout/Control/UI_BloodUp"; // 血量
    /// <summary>
    /// Runtime prefab paths have no file extension and no "Assets/" prefix.
    /// </summary>
    public const string UI_POINTER_PREFAB = "UILayout/Control/UI_LootUp"; // 物品指示箭头
    public const string PLAYER_HEAD_PREFAB = "UILayout/Control/UI_PlayerHeadV2"; // 头顶UI（名称等级）
    public const string COMMON_TEXTURE_PREFAB = "UILayout/UIAtlas/CommonTexture"; // 常用UI原件的预设预设
    /// <summary>
    /// The name NUM_UP_PREFABE is spelled this way, and references must use the same spelling.
    /// </summary>
    public const string NUM_UP_PREFABE = "UILayout/Control/UI_LabelFadeOut"; // 血量数字飘动交互预设
    ///////////////////////////////////////////////////////////
    // 自动更新界面
    public const string AUTO_PATCH_PREFAB = "UILayout/AutoPatch/UIPanelAutoPatch"; // 自动更新界面

    /////////////////////////////////////////////////////////////////
    // 策划模板
    public const string EDITOR_DECORATION_TEMPLATE_PREFAB = "Assets/Develop/Editor/Prefab/DecorationTemplate.prefab";
    /// <summary>
    /// Editor template paths are full project paths that include "Assets/" and the ".prefab"
    /// extension, unlike the runtime paths above.
    /// </summary>
    public const string EDITOR_FLOOR_TEMPLATE_PREFAB = "Assets/Develop/Editor/Prefab/FloorTemplate.prefab";
    public const string EDITOR_PATHPOINT_PREFAB = "Assets/Develop/Editor/Prefab/HeroPathPoint.prefab";
    public const string EDITOR_STAGE_TEMPLATE_PREFAB = "Assets/Develop/Editor/Prefab/StageTemplate.prefab";

    // UI库： 血条
    public const string BLOODBAR_ATLASNAME = "UIAtlas/HP";
    /// <summary>
    /// These sprite names are looked up inside the BLOODBAR_ATLASNAME atlas: 001 is for friends and
    /// 002 is for enemies.
    /// </summary>
    public const string FRIEND_BLOODBAR_SPRITENAME = "UI_HP_001";
    public const string ENEMY_BLOODBAR_SPRITENAME = "UI_HP_002";
    // UI库： 字库
    public const string DEFAULT_FONT_PATH = "UIFont/Content";
    public const string ZONGYI_FONT_PATH = "UIFont/Title";
    /// <summary>
    /// Points under BinaryData/Assetbundle, unlike the two UIFont paths above.
    /// </summary>
    public const string GUI_FONT_ASSETS = "BinaryData/Assetbundle/UIFont";
}
