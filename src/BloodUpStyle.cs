/*
 * How one kind of floating number looks: its animation, colour and gradient, sign prefix, whether
 * the value is jittered, and the label's alignment and overflow.
 */
using UnityEngine;

public class BloodUpStyle
{
    public string anim;
    public Color color;
    public Color colorFadeTop;
    public Color colorFadeBottom;
    public string prefix;
    public bool randomValue;
    public NGUIText.Alignment alignment;
    public UILabel.Overflow overflow;

    public BloodUpStyle(string anim, Color color, Color colorFadeTop, Color colorFadeBottom, string prefix, bool randomValue,
        NGUIText.Alignment alignment, UILabel.Overflow overflow)
    {
        this.anim = anim;
        this.color = color;
        this.colorFadeTop = colorFadeTop;
        this.colorFadeBottom = colorFadeBottom;
        this.prefix = prefix;
        this.randomValue = randomValue;
        this.alignment = alignment;
        this.overflow = overflow;
    }

    // A plain colour: the gradient is white, which leaves the colour as it is.
    public BloodUpStyle(string anim, Color color, string prefix, bool randomValue,
        NGUIText.Alignment alignment, UILabel.Overflow overflow)
        : this(anim, color, Color.white, Color.white, prefix, randomValue, alignment, overflow)
    {
    }
}
