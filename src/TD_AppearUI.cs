/// <summary>
/// Column positions for res_appear_ui.csv run from 0 to 9 without gaps, so each constant is the
/// field's index in a parsed row. CARD_X and CARD_Y sit next to each other at 3 and 4.
/// </summary>
public class TD_AppearUI
{
    public const string _FILENAME = "res_appear_ui.csv";

    public const int		ID	                                = 0;
    public const int		HEAD_ICON	                        = 1;
    public const int		CARD	                            = 2;
    public const int		CARD_X	                            = 3;
    public const int		CARD_Y	                            = 4;
    public const int		CARD_HEIGHT	                        = 5;
    public const int		UITRANSFORM_SCALE	                = 6;
    public const int		UITRANSFORM_POSITION	            = 7;
    public const int		UITRANSFORM_ROTATION	            = 8;
    public const int		MODEL_ANIMATIONS	                = 9;
}
