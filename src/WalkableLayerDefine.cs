/// <summary>
/// Layer flags that each occupy a distinct bit, so they combine with | and test with &amp;; for
/// example, NoWalkable | Jump gives 2 + 4 = 6.
/// </summary>
public static class WalkableLayerDefine
{
    public const int Default = (1 << 0);
    public const int NoWalkable = (1 << 1);
    public const int Jump = (1 << 2);
    public const int CustomLayer1 = (1 << 3);
    public const int CustomLayer2 = (1 << 4);
}
