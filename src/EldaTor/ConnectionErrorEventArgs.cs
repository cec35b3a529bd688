/*
 * Carries an error message to connection error event handlers; the text is set once by the
 * constructor and then only readable.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Timers;

namespace EldaTor {
    /// <summary>
    /// Event arguments for connection error events
    /// </summary>
    public class ConnectionErrorEventArgs : EventArgs
    {
        private string error = String.Empty;

        public ConnectionErrorEventArgs(string error)
        {
            // Replaces the empty default with whatever is passed, so a null argument makes Error
            // return null.
            this.error = error;
        }

        public string Error
        {
            get
            {
                return this.error;
            }
        }
    }
}
