/*
 * String-keyed dictionary that can drop every entry whose key is absent from a given set, and
 * whose indexer returns the default value for a missing key instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Extended dictionary class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class DictionaryEx<T> : Dictionary<string, T>
    {
        /// <summary>
        /// Purges all keys which are not specified with the keep enumarable who correspond to a ditionary entry
        /// </summary>
        /// <param name="keep">The keep keys</param>
        public void PurgeUnused(IEnumerable<string> keep)
        {
            // create array of all the keys, this prevents dictionary enumeration while removing dictionary item
            HashSet<string> keys = new HashSet<string>();
            foreach (string key in this.Keys)
            {
                keys.Add(key);
            }

            // Set lookups keep the check constant-time per key; duplicate keep keys are harmless,
            // and an empty keep clears the dictionary.
            HashSet<string> keepKeys = new HashSet<string>(keep);
            foreach (string key in keys)
            {
                if(!keepKeys.Contains(key))
                {
                    this.Remove(key);
                }
            }
        }

        /// <summary>
        /// Hides the base indexer, so the default-returning read applies only through a
        /// DictionaryEx-typed reference; writes add or replace.
        /// </summary>
        public new T this[string key]
        {
            get
            {
                TryGetValue(key, out T value);
                return value;
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
