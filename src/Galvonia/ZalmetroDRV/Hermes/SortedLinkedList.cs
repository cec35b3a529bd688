/*
 * Keeps values in ascending order in a linked list, inserting each at its sorted place and
 * allowing duplicates. Min and Max read the two ends and are null when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALVONIA.ZalmetroDRV.Hermes
{
    internal class SortedLinkedList<ID_TYPE> : IEnumerable<ID_TYPE>
        where ID_TYPE : struct, IComparable<ID_TYPE>

    {
        private LinkedList<ID_TYPE> _IDs = new LinkedList<ID_TYPE>();

        public void Add(IEnumerable<ID_TYPE> values)
        {
            foreach (ID_TYPE id in values)
                AddID(id);
        }

        /// <summary>
        /// An empty list, a value not below the last one, and a value below the first one each take
        /// a constant-time path. Any other value is placed by walking from the front and inserting
        /// before the first larger value, so equal values keep insertion order. Example: adding 5
        /// to 2, 5, 9 gives 2, 5, 5, 9. The walk always finds such a node because the value is
        /// below the last one.
        /// </summary>
        public void AddID(ID_TYPE id)
        {
            // Add node at and if list doesnt contain any nodes
            if (_IDs.Count == 0)
                _IDs.AddFirst(id);
            else if (id.CompareTo(_IDs.Last.Value) >= 0)
                 _IDs.AddLast(id);
            else if (id.CompareTo(_IDs.First.Value) < 0)
                _IDs.AddFirst(id);
            else
            {
                // we know that there are more than 1 node --> so First != last
                LinkedListNode<ID_TYPE> node = _IDs.First;
                for (; node != null; node = node.Next)
                {
                    if (id.CompareTo(node.Value) < 0)
                    {
                        _IDs.AddBefore(node, id);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first matching node; values not in the list are ignored.
        /// </summary>
        public void RemoveID(ID_TYPE id)
        {
            _IDs.Remove(id);
        }

        public bool Contains(ID_TYPE id)
        {
            return _IDs.Contains(id);
        }

        public void Clear()
        {
            _IDs.Clear();
        }

        public ID_TYPE? Min
        {
            get { return _IDs.Count > 0 ? _IDs.First.Value : (ID_TYPE?)null; }
        }

        public ID_TYPE? Max
        {
            get { return _IDs.Count > 0 ? _IDs.Last.Value : (ID_TYPE?)null; }
        }



        #region IEnumerable<ID_TYPE> Members

        public IEnumerator<ID_TYPE> GetEnumerator()
        {
            return _IDs.GetEnumerator();
            
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
