/*
 * Wraps a private Dictionary from Toolset to OptionStateCollection and forwards each IDictionary
 * member to it. Keys are matched with Toolset's own equality and hash. Enumeration, including Keys
 * and Values, follows the inner dictionary's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obnofen.Pospac.Key.Toolsets
{
    public class ToolsetDictionary : IDictionary<Toolset, OptionStateCollection>
    {

        #region  Class Member Variables	

        private Dictionary<Toolset, OptionStateCollection> m_Map = new Dictionary<Toolset, OptionStateCollection>();

        #endregion
        
        #region  Public Functions	

        /// <summary>
        /// A key that is already present makes the inner Add throw ArgumentException; the indexer's
        /// setter replaces the value instead.
        /// </summary>
        public void Add(Toolset key, OptionStateCollection value)
        {
            m_Map.Add(key, value);
        }

        public bool ContainsKey(Toolset key)
        {
            return m_Map.ContainsKey(key);
        }

        public ICollection<Toolset> Keys
        {
            get { return m_Map.Keys; }
        }

        public bool Remove(Toolset key)
        {
            return m_Map.Remove(key);
        }

        public bool TryGetValue(Toolset key, out OptionStateCollection value)
        {
            return m_Map.TryGetValue(key, out value);
        }

        public ICollection<OptionStateCollection> Values
        {
            get { return m_Map.Values; }
        }

        public OptionStateCollection this[Toolset key]
        {
            // A missing key throws KeyNotFoundException; TryGetValue probes without throwing.
            get { return m_Map[key]; }
            set { m_Map[key] = value; }
        }

        public void Add(KeyValuePair<Toolset, OptionStateCollection> item)
        {
            m_Map.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            m_Map.Clear();
        }

        public bool Contains(KeyValuePair<Toolset, OptionStateCollection> item)
        {
            return m_Map.Contains(item);
        }

        public void CopyTo(KeyValuePair<Toolset, OptionStateCollection>[] array, int arrayIndex)
        {
            // Writes entries from arrayIndex onward in enumeration order. An array too short from
            // that point throws once its end is passed, after the earlier slots have already been
            // written.
            foreach (KeyValuePair<Toolset, OptionStateCollection> map in m_Map)
                array[arrayIndex++] = map;
        }

        public int Count
        {
            // Enumerable.Count uses the dictionary's own count, so this does not iterate.
            get { return m_Map.Count(); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<Toolset, OptionStateCollection> item)
        {
            // Removes the entry only when both the key and its value match. The value is compared
            // with OptionStateCollection equality, so a different but sequence-equal collection
            // also matches.
            return m_Map.Contains(item) && m_Map.Remove(item.Key);
        }

        public bool ContainsValue(OptionStateCollection value)
        {
            // Linear scan over all values, using OptionStateCollection equality.
            return m_Map.ContainsValue(value);
        }

        #endregion

        #region IEnumerable<KeyValuePair<Toolset,OptionStateCollection>> Members
        public IEnumerator<KeyValuePair<Toolset, OptionStateCollection>> GetEnumerator()
        {
            return m_Map.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Map.GetEnumerator();
        }

        #endregion
    }
}
