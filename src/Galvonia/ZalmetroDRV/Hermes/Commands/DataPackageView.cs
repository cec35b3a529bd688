using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    /// <summary>
    /// A view on a list of data without any copying.
    /// </summary>
    internal class DataPackageView : IList<byte>
    {
        /// <summary>
        /// The view shares the underlying list, so later changes to that list show through this
        /// view.
        /// </summary>
        IList<byte> _data;
        int _startPos;
        int _len;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPackageView"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="startPos">The start pos.</param>
        /// <param name="len">The length of the segment</param>
        public DataPackageView(IList<byte> data, int startPos, int len)
        {
            _data = data;
            _startPos = startPos;
            // A segment running past the end of the list is cut short, e.g. 10 bytes with startPos
            // 8 and len 5 gives a length of 2. A negative startPos or len is not checked here.
            if (startPos + len > data.Count)
                _len = data.Count - _startPos;
            else
                _len = len;
        }

        /// <summary>
        /// Gets a sub view of this view.
        /// </summary>
        /// <param name="index">The index where the sub view begins</param>
        /// <param name="count">The length of the subview.</param>
        public DataPackageView GetSubView(int index, int count)
        {
            // Index and count are taken relative to this view, but the clamp is applied against
            // the whole underlying list rather than against this view's own length.
            return new DataPackageView(_data, _startPos + index, count);
        }

        private int IndexOfInternal(byte item)
        {
            // Returns the position inside the view, not inside the underlying list.
            for (int n = 0; n < _len; n++)
            {
                if (_data[_startPos + n] == item)
                    return n;
            }
            return -1;
        }

        #region IList<byte> Members

        int IList<byte>.IndexOf(byte item)
        {
            return IndexOfInternal(item);
        }

        void IList<byte>.Insert(int index, byte item)
        {
            throw new NotSupportedException();
        }

        void IList<byte>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public byte this[int index]
        {
            get
            {
                // Only the upper bound is checked, so a negative index reads before the view's
                // start when _startPos is large enough.
                if (!(index < _len))
                    throw new ArgumentOutOfRangeException("index");
                return _data[_startPos + index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region ICollection<byte> Members

        void ICollection<byte>.Add(byte item)
        {
            throw new NotSupportedException();
        }

        void ICollection<byte>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<byte>.Contains(byte item)
        {
            return IndexOfInternal(item) >= 0;
        }

        /// <summary>
        /// Copies specified parts of the view to the target list
        /// </summary>
        /// <param name="array">The target to copy to.</param>
        /// <param name="arrayIndex">The start position on the target list</param>
        /// <param name="sourceStartIndex">The start index in the view</param>
        /// <param name="count">The size of the segment to copy</param>        
        public void CopyTo(byte[] array, int arrayIndex, int sourceStartIndex, int count)
        {            
            // The count is capped at the view length and not at the length minus sourceStartIndex,
            // so the caller must keep sourceStartIndex + count within the view.
            for (int n = 0; n < _len && n < count; n++)
            {
                array[arrayIndex + n] = _data[_startPos + n + sourceStartIndex];
            }
        }

        /// <summary>
        /// Copies the complete view to the target list
        /// </summary>
        /// <param name="array">The target to copy to.</param>
        /// <param name="arrayIndex">The start position on the target list</param>        
        public void CopyTo(byte[] array, int arrayIndex)
        {
            for (int n = 0; n < _len; n++)
            {
                array[arrayIndex + n] = _data[_startPos + n];
            }
        }

        public int Count
        {
            get
            {
                return _len;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        bool ICollection<byte>.Remove(byte item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable<byte> Members

        /// <summary>
        /// Elements are read lazily from the shared list, so changes made during enumeration are
        /// seen.
        /// </summary>
        IEnumerator<byte> IEnumerable<byte>.GetEnumerator()
        {
            for (int n = 0; n < _len; n++)
            {                
                yield return _data[_startPos + n];
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            for (int n = 0; n < _len; n++)
            {
                yield return _data[_startPos + n];
            }
        }

        #endregion
    }
}
