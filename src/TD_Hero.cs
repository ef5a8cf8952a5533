/// <summary>
/// Names the zero-based column positions in res_role.csv so that a hero row's fields can be fetched
/// by constant instead of by bare number. The indexes run contiguously from 0 to 65. Inserting or
/// removing a column in the data file shifts every later field, so all constants after that point
/// must move by the same amount. Spell fields alternate id and unlock level: SPELL_ID1 at 7 is
/// followed by SPELL1_UNLOCK_LEVEL at 8, and so on up to 13 and 14. The EQUIP slots fill 57 to 60,
/// and the TYPE_LABEL slots fill 61 to 65.
/// </summary>
public class TD_Hero
{
    public const string _FILENAME = "res_role.csv";

    public const int		ID	                                = 0;
    public const int		NAME	                            = 1;
    public const int		DESCRIPT	                        = 2;
    public const int		APPEAR_ID	                        = 3;
    public const int		AI_DIR	                            = 4;
    public const int		AI_ID	                            = 5;
    public const int		SPELL_COMMON_ID	                    = 6;
    public const int		SPELL_ID1	                        = 7;
    public const int		SPELL1_UNLOCK_LEVEL	                = 8;
    public const int		SPELL_ID2	                        = 9;
    public const int		SPELL2_UNLOCK_LEVEL	                = 10;
    public const int		SPELL_ID3	                        = 11;
    public const int		SPELL3_UNLOCK_LEVEL	                = 12;
    public const int		SPELL_ID4	                        = 13;
    public const int		SPELL4_UNLOCK_LEVEL	                = 14;
    public const int		BODY_RADIUS	                        = 15;
    public const int		BODY_SCALE	                        = 16;
    public const int		BORN_TIME	                        = 17;
    public const int		BORN_BUFF_1	                        = 18;
    public const int		BORN_BUFF_2	                        = 19;
    public const int		BORN_BUFF_3	                        = 20;
    public const int		DIE_FADE_OUT	                    = 21;
    public const int		NO_DIE_DOWN	                        = 22;
    public const int		HP_VISIBLE	                        = 23;
    public const int		DIE_SOUND	                        = 24;
    public const int		PAGE	                            = 25;
    public const int		SEQUENCE	                        = 26;
    public const int		BASIC_LIFE	                        = 27;
    public const int		LIFE_GROWN	                        = 28;
    public const int		BASIC_ANGER	                        = 29;
    public const int		ANGER_GROWN	                        = 30;
    public const int		BASIC_PHYSIC_DMG	                = 31;
    public const int		PHYSIC_DMG_GROW	                    = 32;
    public const int		BASIC_ENERGY_DMG	                = 33;
    public const int		ENERGY_DMG_GROWN	                = 34;
    public const int		BASIC_PHYSIC_DEF	                = 35;
    public const int		PHYSIC_DEF_GROWN	                = 36;
    public const int		BASIC_MAGIC_DEF	                    = 37;
    public const int		MAGIC_DEF_GROWN	                    = 38;
    public const int		PRO_ALL_SHIELD	                    = 39;
    public const int		PRO_ALL_SHIELD_GROWN	            = 40;
    public const int		HP_RECOVER_VALUE	                = 41;
    public const int		MP_RECOVER_VALUE	                = 42;
    public const int		PHYSICS_CRIT	                    = 43;
    public const int		ENERGY_CRIT	                        = 44;
    public const int		CRI_MULTI_RATIO	                    = 45;
    public const int		HIT_RATIO	                        = 46;
    public const int		DODGE	                            = 47;
    public const int		PHY_DEF_STICK	                    = 48;
    public const int		ENE_DEF_STICK	                    = 49;
    public const int		SUCK_BLOOD	                        = 50;
    public const int		INITIALIZED	                        = 51;
    public const int		STAR_LEVEL	                        = 52;
    public const int		ADVANCED_GROUP_ID	                = 53;
    public const int		PHYLUM	                            = 54;
    public const int		BORN_SKILL_NAME	                    = 55;
    public const int		VICTORY_SKILL_NAME	                = 56;
    public const int		EQUIP1	                            = 57;
    public const int		EQUIP2	                            = 58;
    public const int		EQUIP3	                            = 59;
    public const int		EQUIP4	                            = 60;
    public const int		TYPE_LABEL_1	                    = 61;
    public const int		TYPE_LABEL_2	                    = 62;
    public const int		TYPE_LABEL_3	                    = 63;
    public const int		TYPE_LABEL_4	                    = 64;
    public const int		TYPE_LABEL_5	                    = 65;
}
