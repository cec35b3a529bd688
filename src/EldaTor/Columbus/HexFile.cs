/*
 * Collects parsed records keyed by address and keeps a running total of their ByteCount, which
 * callers use as the denominator for progress; enumeration hands back the stored address and
 * record pairs.
 */
using System;
using System.Collections.Generic;

namespace EldaTor.Columbus
{
    class HexFile : IEnumerable<KeyValuePair<UInt16, FlashData>>
    {
        private Dictionary<UInt16, FlashData> _data = new Dictionary<UInt16, FlashData>();

        private int bytesCount = 0;
        public int BytesCount
        {
            get { return bytesCount; } 
        }

        internal void Add(UInt16 address, FlashData flashdata)
        {
            // Dictionary.Add throws on a repeated address before the total is updated.
            _data.Add(address, flashdata);
            bytesCount += flashdata.ByteCount;
        }

        #region IEnumerable<KeyValuePair<ushort,FlashData>> Members

        public IEnumerator<KeyValuePair<ushort, FlashData>> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
