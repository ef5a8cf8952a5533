/*
 * The scene's darkening overlay used during a show time: the object this sits on is shown while an
 * actor is spotlighted and hidden otherwise.
 */
using UnityEngine;

public class ShadeControl : MonoBehaviour
{
    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }
}
