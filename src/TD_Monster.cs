/// <summary>
/// Names the zero-based column positions of res_monster.csv so that a monster row's fields can be
/// read by constant instead of by bare number. The indexes are contiguous from 0 to 35, so a column
/// inserted in the data file forces every later constant to shift by one. The layout differs from
/// the hero table: NAME sits at 3 here but at 1 in TD_Hero, and AI_DIR sits at 7 here but at 4
/// there. The same field name therefore maps to a different index in each table, and constants from
/// one class cannot be used on the other table's rows.
/// </summary>
public class TD_Monster
{
    public const string _FILENAME = "res_monster.csv";

    public const int		ID	                            = 0;
    public const int		LEVEL	                        = 1;
    public const int		MONSTER_DESC	                = 2;
    public const int		NAME	                        = 3;
    public const int		APPEAR_ID	                    = 4;
    public const int		SYMBOLE	                        = 5;
    public const int		QUALITY	                        = 6;
    public const int		AI_DIR	                        = 7;
    public const int		AI_ID	                        = 8;
    public const int		BODY_RADIUS	                    = 9;
    public const int		BODY_SCALE	                    = 10;
    public const int		BORN_TIME	                    = 11;
    public const int		BORN_BUFF_1                     = 12;
    public const int		BORN_BUFF_2                     = 13;
    public const int		BORN_BUFF_3                     = 14;
    public const int		BORN_MP	                        = 15;
    public const int		KILL_MP_REC	                    = 16;
    public const int		DIE_FADE_OUT	                = 17;
    public const int		NO_DIE_DOWN	                    = 18;
    public const int		HP_VISIBLE	                    = 19;
    public const int		DIE_SOUND	                    = 20;
    public const int		LIFE_FACTOR	                    = 21;
    public const int		ANGER_FACTOR	               = 22;
    public const int		PHYSIC_DMG_FACTOR	            = 23;
    public const int		ENERGY_DMG_FACTOR	            = 24;
    public const int		PHYSIC_DEF_FACTOR	            = 25;
    public const int		MAGIC_DEF_FACTOR	            = 26;
    public const int		PHYCRIT_FACTOR	                = 27;
    public const int		ENECRIT_FACTOR	                = 28;
    public const int		DODGE_FACTOR	                = 29;
    public const int		SUCK_FACTOR	                    = 30;
    public const int		ALL_SHIELD_FACTOR	            = 31;
    public const int		CAMP	                        = 32;
    public const int		PHYLUM	                        = 33;
    public const int		BORN_SKILL_NAME	                = 34;
    public const int		VICTORY_SKILL_NAME	            = 35;
};
