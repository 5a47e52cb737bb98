/*
 * A mutable, list-backed collection of OptionState entries that keeps insertion order and allows
 * duplicates. Besides the ICollection members, it can build entries from bare Option values that
 * share one demo flag. It can also OR together the masks of one module and report whether any
 * entry is in demo state. Collections compare element by element, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Option = Obnofen.Pospac.Engine.Invoke.SecurityKey.Option;
using OptionState = Obnofen.Pospac.Engine.Invoke.SecurityKey.OptionState;

namespace Obnofen.Pospac.Key.Toolsets
{
    public class OptionStateCollection : ICollection<OptionState>, IEquatable<OptionStateCollection>
    {
        #region Class Member Variables
        private List<OptionState> m_List;
        #endregion

        #region Constructor
        public OptionStateCollection()
        {
            m_List = new List<OptionState>();
        }

        /// <summary>
        /// Copies the source into a new list, so later changes to the source do not show here; a
        /// null source makes ToList throw.
        /// </summary>
        public OptionStateCollection(IEnumerable<OptionState> collection)
        {
            m_List = collection.ToList();
        }

        /// <summary>
        /// Entries built this way are all marked non-demo.
        /// </summary>
        public OptionStateCollection(params Option[] collection)
            : this(false, collection)
        {
        }

        /// <summary>
        /// Every Option becomes an OptionState carrying the same isDemo flag.
        /// </summary>
        public OptionStateCollection(bool isDemo, params Option[] collection)
        {
            m_List = collection.ToList().ConvertAll(x => new OptionState(x, isDemo));
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Appends in enumeration order without checking for duplicates.
        /// </summary>
        public void AddRange(IEnumerable<OptionState> collection)
        {
            IEnumerator<OptionState> enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
                m_List.Add(enumerator.Current);
        }

        /// <summary>
        /// OR's the masks of all the options of the given module in this collection
        /// </summary>
        /// <returns>the OR'ed option value</returns>
        public int ModuleOptions(int moduleNumber)
        {
            // Example: entries of module 2 with masks 1 and 4, plus one entry of module 3 with
            // mask 2, give ModuleOptions(2) = 5; a module with no entries gives 0.
            int result = 0;
            foreach (OptionState item in m_List)
            {
                if (item.Module == moduleNumber)
                    result |= item.Mask;
            }
            return result;
        }

        public bool DemoStatus()
        {
            return m_List.Any(x => x.DemoStatus);
        }

        public bool DemoStatus(int moduleNumber)
        {
            // True only when some entry belongs to the module and is in demo state; entries of
            // other modules never count.
            return m_List.Any(x => x.Module == moduleNumber ? x.DemoStatus : false);
        }

        #endregion

        #region ICollection<Option> Members

        public void Add(OptionState item)
        {
            m_List.Add(item);
        }

        public void Clear()
        {
            m_List.Clear();
        }

        public bool Contains(OptionState item)
        {
            return m_List.Contains(item);
        }

        /// <summary>
        /// Matches on the Option alone, so an entry is found whatever its demo state, unlike the
        /// OptionState overload.
        /// </summary>
        public bool Contains(Option item)
        {
            return m_List.Any(x => x.Option == item);
        }

        public void CopyTo(OptionState[] array, int arrayIndex)
        {
            m_List.CopyTo(array, arrayIndex);
        }

        public OptionState[] ToArray()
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

        public bool Remove(OptionState item)
        {
            return m_List.Remove(item);
        }

        #endregion

        #region IEnumerable<Option> Members

        public IEnumerator<OptionState> GetEnumerator()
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

        #region IEquatable<OptionCollection> Members

        public bool Equals(OptionStateCollection other)
        {
            // Order-sensitive: the same options in a different order compare unequal, and each
            // pair is compared with OptionState's own equality. other must not be null, since
            // SequenceEqual rejects a null argument.
            return this.SequenceEqual(other);
        }

        public override bool Equals(object obj)
        {
            // Only an object of exactly this runtime type is compared by content; anything else
            // falls back to reference equality.
            return (obj != null && obj.GetType().Equals(GetType())) ? Equals(obj as OptionStateCollection) : base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The sum of option values ignores order and demo state. Collections that Equals calls
            // equal therefore hash alike, while reordered collections share a hash without being
            // equal.
            return (m_List != null) ? (m_List.Sum(member => ((int)member.Option))) : (base.GetHashCode());
        }

        public static bool operator ==(OptionStateCollection left, object right)
        {
            // Two null references are equal and a null left with a non-null right is not;
            // otherwise the object overload of Equals decides.
            return Object.ReferenceEquals(left, right) || (!Object.ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(OptionStateCollection left, object right)
        {
            return !(left == right);
        }

        #endregion
    }
}
