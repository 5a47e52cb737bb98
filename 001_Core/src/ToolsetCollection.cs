/*
 * A mutable, list-backed collection of Toolset values, marked for data-contract serialization as a
 * collection. It keeps insertion order and allows duplicates. It can report whether any member is
 * a demo toolset, and it compares with another collection element by element, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Obnofen.Pospac.Key.Toolsets
{

    [CollectionDataContract(Namespace = "http://schemas.pospac.example/pospackey/2010/09/")]
    public class ToolsetCollection : ICollection<Toolset>, IEquatable<ToolsetCollection>
    {
        #region Class Member Variables
        private List<Toolset> m_List;
        #endregion

        #region Constructor
        public ToolsetCollection()
        {
            m_List = new List<Toolset>();
        }

        /// <summary>
        /// Copies the source into its own list; a null source makes ToList throw.
        /// </summary>
        public ToolsetCollection(IEnumerable<Toolset> collection)
        {
            m_List = collection.ToList();
        }

        public ToolsetCollection(params Toolset[] collection)
        {
            m_List = collection.ToList();
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Appends in enumeration order with no duplicate check.
        /// </summary>
        public void AddRange(IEnumerable<Toolset> collection)
        {
            IEnumerator<Toolset> enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
                m_List.Add(enumerator.Current);
        }

        public bool DemoStatus()
        {
            // False for an empty collection.
            return m_List.Any(x => x.DemoStatus);
        }

        #endregion

        #region ICollection<Toolset> Members

        public void Add(Toolset item)
        {
            m_List.Add(item);
        }

        public void Clear()
        {
            m_List.Clear();
        }

        public bool Contains(Toolset item)
        {
            return m_List.Contains(item);
        }

        public void CopyTo(Toolset[] array, int arrayIndex)
        {
            m_List.CopyTo(array, arrayIndex);
        }

        public Toolset[] ToArray()
        {
            return m_List.ToArray();
        }

        public int Count
        {
            get { return m_List.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(Toolset item)
        {
            return m_List.Remove(item);
        }

        #endregion

        #region IEnumerable<Toolset> Members

        public IEnumerator<Toolset> GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        #endregion

        #region IEquatable<ToolsetCollection> Members

        public bool Equals(ToolsetCollection other)
        {
            // A null argument gives false rather than an exception. Otherwise equality needs the
            // same toolsets in the same order under Toolset's own equality.
            return other != null && this.SequenceEqual(other);
        }

        #endregion
    }
}
