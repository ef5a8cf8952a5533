/*
 * The render layers the code names. Shade is the spotlight layer: actors on it keep playing while
 * the rest of the scene is frozen and darkened.
 */
public enum LAYER_ID
{
    Default = 0,
    UI = 8,
    Shade = 10,
}
