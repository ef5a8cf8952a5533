/*
 * Shared integer codes, delegates and an enum used across rendering and logic: skill cast side,
 * effect attachment, entity effect kinds, download states, a download callback and the main
 * procedure state.
 */
using UnityEngine;

///////////////////////////////////////////////////////////
// 接口所对应的数据结构

// 技能相关结构和定义
public static class CastSide
{
    public const int CS_SOURCE = 1; // 来源方（激活着一方）
    public const int CS_TARGET = 2; // 作用方（被动着一方）
}
// 特效挂载相关结构和定义
public static class SpellEffectAttachType
{
    public const int SEAT_BODY = 1;
    public const int SEAT_SCENE = 2;
}
// 实体特效相关结构和定义
public static class EntityEffectType
{
    public const int EFT_FLY = 1; // 飞行特效
    public const int EFT_LINE = 2; // 线段跳跃特效
}

// 通用数据流管理器相关结构和定义
public static class DownloadState
{
    /// <summary>
    /// Failures are negative, success is 0 and in-progress is 1, so a sign test separates failure
    /// from the rest.
    /// </summary>
    public const int DS_DOWNLOADING = 1; // 下载中
    public const int DS_DOWNLOAD_FAIL = -1; // 下载资源失败
    public const int DS_WRITE_FILE_FAIL = -2; // 写入本地文件失败
    public const int DS_OK = 0; // 下载并写入文件成功
}
// 通用数据流管理器相关结构和定义
public delegate void DownloadCallback(string error, string url, WWW www);

// 回调
public delegate void CALLBACK(object[] args);

// 逻辑主线程状态
public enum GameProcedureState
{
    /// <summary>
    /// The values after GPS_NONE count up implicitly: GPS_GAME is 1, GPS_AUTO_PATCH is 2 and
    /// GPS_RELOGIN is 3.
    /// </summary>
    GPS_NONE = 0,
    GPS_GAME, // 正常游戏逻辑过程
    GPS_AUTO_PATCH,
    GPS_RELOGIN, // 重新登录状态
}
