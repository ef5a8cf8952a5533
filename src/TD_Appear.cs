/// <summary>
/// Zero-based column indexes for rows of res_appear.csv, one constant per field.
/// </summary>
public class TD_Appear
{
    public const string _FILENAME = "res_appear.csv";

    public const int		ID	                                = 0;
    public const int		UI_ID	                            = 1;
    public const int		SCENE_ID	                        = 2;
}
