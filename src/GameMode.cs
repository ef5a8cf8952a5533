/*
 * Whether the battle on screen is played live (record mode, positions are recorded) or replayed
 * from a record (positions come from the record, see ActorManager.SetActorPosInReplayMode).
 */
public static class GameMode
{
    static bool recordMode = true;

    public static bool IsRecordMode()
    {
        return recordMode;
    }

    // Called from Lua when a replay starts (false) or ends (true).
    public static void SetRecordMode(bool record)
    {
        recordMode = record;
    }
}
