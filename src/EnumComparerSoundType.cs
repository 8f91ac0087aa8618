/*
 * Equality comparer for SoundType keys: equal when identical, hashed by integer value.
 */
using System.Collections.Generic;

public struct EnumComparerSoundType : IEqualityComparer<SoundType>
{
    public bool Equals(SoundType x, SoundType y)
    {
        return x == y;
    }

    public int GetHashCode(SoundType obj)
    {
        return (int)obj;
    }
}
