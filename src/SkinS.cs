/*
 * Records a skin by name and numeric fields. Clone gives a shallow copy, and FindSameSkinSFrom
 * finds a matching entry in a list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SkinS : ICloneable
{
    public string na;
    public int gr;
    public int l;
    public int q;
    public bool n;

    public SkinS()
    {
    }

    public object Clone()
    {
        return MemberwiseClone();
    }

    /// <summary>
    /// Compares only na, gr and l, ignoring q and n. It returns the first match or null.
    /// </summary>
    public static SkinS FindSameSkinSFrom(List<SkinS> _from, SkinS _skinS)
    {
        return _from.Find(x => x.na == _skinS.na && x.gr == _skinS.gr && x.l == _skinS.l);
    }
}
