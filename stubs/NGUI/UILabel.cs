// Stand-in for NGUI's UILabel and NGUIText: text measured with a fixed advance of half the font size per character.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
	public enum Crispness { Never, OnDesktop, Always }

	[SerializeField] protected string mText = "";
	[SerializeField] protected int mFontSize = 16;
	[SerializeField] protected Font mTrueTypeFont;
	[SerializeField] protected Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] protected NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] protected Crispness mCrispness = Crispness.OnDesktop;
	[SerializeField] protected bool mApplyGradient = false;
	[SerializeField] protected Color mGradientTop = Color.white;
	[SerializeField] protected Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);

	Vector2 mPrintedSize;

	public string text { get { return mText; } set { mText = value ?? ""; ProcessText(); } }
	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Max(value, 1); ProcessText(); } }
	public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; ProcessText(); } }
	public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; ProcessText(); } }
	public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
	public Crispness keepCrispWhenShrunk { get { return mCrispness; } set { mCrispness = value; } }
	public bool applyGradient { get { return mApplyGradient; } set { mApplyGradient = value; } }
	public Color gradientTop { get { return mGradientTop; } set { mGradientTop = value; } }
	public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }

	// Size of the text as laid out inside the label (after wrapping, clamping or shrinking).
	public Vector2 printedSize { get { ProcessText(); return mPrintedSize; } }

	protected override void OnResize() { ProcessText(); }

	// Lays the text out as the overflow method says; the resize methods fit the widget to it.
	void ProcessText()
	{
		string plain = NGUIText.StripSymbols(mText);
		int size = Mathf.Max(mFontSize, 1);
		List<string> lines = NGUIText.WrapText(plain, mOverflow == Overflow.ResizeFreely ? int.MaxValue : NGUIText.CharsPerLine(mWidth, size));
		if (mOverflow == Overflow.ClampContent)
		{
			int fit = mHeight / size;
			if (lines.Count > fit) lines.RemoveRange(fit, lines.Count - fit);
		}
		else if (mOverflow == Overflow.ShrinkContent)
		{
			while (size > 1 && (lines.Count * size > mHeight || mWidth < size * 0.5f))
			{
				--size;
				lines = NGUIText.WrapText(plain, NGUIText.CharsPerLine(mWidth, size));
			}
		}
		mPrintedSize = NGUIText.Measure(lines, size);
		if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.CeilToInt(mPrintedSize.x);
		if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) mHeight = Mathf.CeilToInt(mPrintedSize.y);
	}
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }

	// Colour and style tags ([ff0000], [-], [b], [/b], ...) take no room.
	static readonly Regex sSymbols = new Regex(@"\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?(?:b|i|u|s|sub|sup))\]");

	internal static string StripSymbols(string text) { return sSymbols.Replace(text ?? "", ""); }

	// Characters that fit on a line: each one advances half the font size.
	internal static int CharsPerLine(int width, int fontSize)
	{
		return Mathf.Max(1, Mathf.FloorToInt(width / (fontSize * 0.5f)));
	}

	// Breaks every paragraph into lines of at most maxChars characters, at a space where one falls in reach.
	internal static List<string> WrapText(string text, int maxChars)
	{
		List<string> lines = new List<string>();
		foreach (string para in text.Split('\n'))
		{
			string rest = para.TrimEnd('\r');
			while (rest.Length > maxChars)
			{
				int cut = rest.LastIndexOf(' ', maxChars);
				if (cut <= 0) { lines.Add(rest.Substring(0, maxChars)); rest = rest.Substring(maxChars); }
				else { lines.Add(rest.Substring(0, cut)); rest = rest.Substring(cut + 1); }
			}
			lines.Add(rest);
		}
		return lines;
	}

	// Width of the longest line times half the font size, height one font size a line; nothing for no text.
	internal static Vector2 Measure(List<string> lines, int fontSize)
	{
		int longest = 0;
		foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
		if (longest == 0 && lines.Count <= 1) return Vector2.zero;
		return new Vector2(longest * fontSize * 0.5f, lines.Count * fontSize);
	}
}
