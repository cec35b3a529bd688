/*
 * Event data exposing a device UID as a byte list. The constructor keeps the caller's list
 * instance rather than copying it. The initial empty list is therefore replaced, and later changes
 * to the passed list show through Uid.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Maintenance
{
    internal class UidReceivedEventArgs : EventArgs
    {
        #region Properties
        public IList<byte> Uid
        {
            get { return m_uid; }
        }
        #endregion

        #region Attributes
        private List<byte> m_uid = new List<byte>();
        #endregion


        internal UidReceivedEventArgs(List<byte> uid)
        {
            m_uid = uid;
        }
    }
}
