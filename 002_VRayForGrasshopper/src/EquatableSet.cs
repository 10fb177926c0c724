/*
 * A HashSet whose equality compares elements in enumeration order; the copy constructor copies
 * another set's elements, and a null argument makes SequenceEqual throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VRayForGrasshopper
{
    public class EquatableSet<T> : HashSet<T>, IEquatable<EquatableSet<T>>
    {
        public EquatableSet() : base() { }
        public EquatableSet(EquatableSet<T> other) : base(other) { }

        public bool Equals(EquatableSet<T> other)
        {
            return this.SequenceEqual(other);
        }
    }
}
