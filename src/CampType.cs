/// <summary>
/// Integer camp ids: CT_NONE is 0 and CT_PLAYER is 1.
/// </summary>
public class CampType
{
	public const int CT_NONE = 0;
	public const int CT_PLAYER = 1;
}
