/// <summary>
/// Column positions for res_appear_3d.csv run from 0 to 11 without gaps, so each constant is a
/// field's index within a split row. SHADOW_W and SHADOW_H sit side by side at 9 and 10, and a
/// column inserted in the file shifts every later constant.
/// </summary>
public class TD_AppearScene
{
    public const string _FILENAME = "res_appear_3d.csv";

    public const int		ID	                              = 0;
    public const int		PREFAB	                          = 1;
    public const int		FX_SCALE	                      = 2;
    public const int		SCALE	                          = 3;
    public const int		HEIGHT	                          = 4;
    public const int		HEART_HEIGHT	                    = 5;
    public const int		RUN_SPEED	                        = 6;
    public const int		ACCELATE_SPD	                    = 7;
    public const int		ANGLE_SPD	                        = 8;
    public const int		SHADOW_W	                        = 9;
    public const int		SHADOW_H	                        = 10;
    public const int		BODY_LEAN_TERRAIN	                = 11;
}
