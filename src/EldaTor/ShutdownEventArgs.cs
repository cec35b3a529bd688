/*
 * Event argument with a read-only flag, set once at construction, that tells handlers whether
 * shutdown should be prevented.
 */
using System;

namespace EldaTor
{
    public class ShutdownEventArgs : EventArgs
    {
        private bool _prevent_shutdown = false;
        public bool PreventShutdown
        {
            get
            {
                return _prevent_shutdown;
            }
        }

        public ShutdownEventArgs( bool prevent_shutdown )
        {
            _prevent_shutdown = prevent_shutdown;
        }
    }    
}
