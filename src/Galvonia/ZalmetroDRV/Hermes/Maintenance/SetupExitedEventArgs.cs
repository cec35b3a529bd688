/*
 * Carries how the device's setup dialog ended and whether the client restarts, as decoded from a
 * setup-exit reply; both values are fixed at construction and read-only afterwards.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Maintenance;

namespace GALVONIA.ZalmetroDRV.Hermes.Maintenance
{
    class SetupExitedEventArgs : EventArgs
    {
        private bool clientRestarts;
        /// <summary>
        /// The constructor always overwrites the Cancelled default.
        /// </summary>
        private SetupExitMode exitMode = SetupExitMode.Cancelled;

        internal SetupExitedEventArgs(SetupExitMode exitMode, bool clientRestarts)
        {
            this.exitMode = exitMode;
            this.clientRestarts = clientRestarts;
        }

        public SetupExitMode ExitMode
        {
            get
            {
                return exitMode;
            }
        }

        public bool ClientRestarts
        {
            get { return clientRestarts; }
        }
    }
}
