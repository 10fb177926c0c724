/*
 * A Dictionary that equals another when their counts match and their keys and values match
 * position by position in enumeration order; a null argument gives false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VRayForGrasshopper
{
    public class EquatableDict<TKey, TValue> :
        Dictionary<TKey, TValue>,
        IEquatable<EquatableDict<TKey, TValue>>
    {
        public bool Equals(EquatableDict<TKey, TValue> other)
        {
            return other != null &&
                   this.Count == other.Count &&
                   this.Keys.SequenceEqual(other.Keys) &&
                   this.Values.SequenceEqual(other.Values);
        }
    }
}
