/*
 * Event data carrying one message string. The constructor replaces the String.Empty default, so
 * whatever is passed, null included, is what Message returns.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Maintenance
{
    internal class ReceivedMessageEventArgs : EventArgs
    {
        #region Properties
        public string Message
        {
            get { return this.message; }
        }
        #endregion

        #region Attributes

        private String message = String.Empty;
        #endregion


        internal ReceivedMessageEventArgs(string message)
        {
            this.message = message;
        }
    }
}
