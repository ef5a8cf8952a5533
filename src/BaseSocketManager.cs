/*
 * The game's socket hub, polled each game frame and reset when the game environment is cleared.
 * This part of the program opens no connection, so there is nothing to poll or close.
 */
public static class BaseSocketManager
{
    public static void Update()
    {
    }

    public static void Reset()
    {
    }
}
