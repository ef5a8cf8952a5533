/*
 * A version of four dot-separated integers a.b.c.d: a.b is the binary (app) version, c the major
 * patch and d the minor patch. Load accepts only that form and leaves the value unchanged
 * otherwise. Comparisons run over all four numbers in order, except BinaryGreat, which reads a.b.
 */
using System.Globalization;

public class VersionData
{
    int[] parts = new int[4];

    public bool Load(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;

        string[] sz = text.Split('.');
        if (sz.Length != 4)
            return false;

        int[] values = new int[4];
        for (int i = 0; i < 4; i++)
        {
            if (!int.TryParse(sz[i], NumberStyles.None, CultureInfo.InvariantCulture, out values[i]))
                return false;
        }

        parts = values;
        return true;
    }

    public void SetValue(VersionData other)
    {
        for (int i = 0; i < 4; i++)
        {
            parts[i] = other.parts[i];
        }
    }

    public VersionData Clone()
    {
        VersionData vd = new VersionData();
        vd.SetValue(this);
        return vd;
    }

    // Compares the first count numbers: -1, 0 or 1.
    int Compare(VersionData other, int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (parts[i] != other.parts[i])
                return parts[i] > other.parts[i] ? 1 : -1;
        }
        return 0;
    }

    public int CompareTo(VersionData other)
    {
        return Compare(other, 4);
    }

    public bool Equal(VersionData other)
    {
        return Compare(other, 4) == 0;
    }

    public bool Great(VersionData other)
    {
        return Compare(other, 4) > 0;
    }

    public bool BinaryGreat(VersionData other)
    {
        return Compare(other, 2) > 0;
    }

    public bool IsMajorVersion()
    {
        return parts[3] == 0;
    }

    public void NormalizeToMajorVersion()
    {
        parts[3] = 0;
    }

    public void NormalizeToBinaryVersion()
    {
        parts[2] = 0;
        parts[3] = 0;
    }

    public override string ToString()
    {
        return string.Format("{0}.{1}.{2}.{3}", parts[0], parts[1], parts[2], parts[3]);
    }
}
