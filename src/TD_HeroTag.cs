/// <summary>
/// Column indexes 0 to 3 for rows of res_herotag.csv.
/// </summary>
public class TD_HeroTag
{
    public const string _FILENAME = "res_herotag.csv";
    
    public const int		ID	    = 0;
    public const int		NAME	= 1;
    public const int		DESCRIPT	= 2;
    public const int		ICON	= 3;
};
