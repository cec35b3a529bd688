/*
 * Carries the record and the cell index, both set at construction, for an event raised when a link
 * in a record's cell is followed.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.Data;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    class LinkFollowedEventArgs : EventArgs
    {
        private IRecord _record;
        private int _cellIndex;

        public LinkFollowedEventArgs(IRecord record, int cellIndex)
        {
            _record = record;
            _cellIndex = cellIndex;
        }

        public IRecord Record
        {
            get { return _record; }
        }

        public int CellIndex
        {
            get { return _cellIndex; }
        }
    }
}
