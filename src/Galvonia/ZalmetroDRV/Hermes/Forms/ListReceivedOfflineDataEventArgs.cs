/*
 * Carries to event handlers the record modified last and the list of all modified records. Both
 * are stored exactly as passed, so either may be null.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Data;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    class ListReceivedOfflineDataEventArgs : EventArgs
    {
        private IRecord _lastModifiedRecord = null;
        private IList<IRecord> _modifiedRecords = null;

        /// <summary>
        /// Neither argument is checked or copied; the caller's list reference is exposed directly.
        /// </summary>
        public ListReceivedOfflineDataEventArgs(IRecord lastModifiedRecord, IList<IRecord> modifiedRecords)
        {
            _lastModifiedRecord = lastModifiedRecord;
            _modifiedRecords = modifiedRecords;
        }

        public IRecord LastModifiedRecord
        {
            get
            {
                return _lastModifiedRecord;
            }
        }

        public IList<IRecord> ModifiedRecords
        {
            get
            {
                return _modifiedRecords;
            }
        }
    }
}
