using System;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Defines the EventArgs-class for the icon-touched event.
    /// </summary>
    internal class IconTouchedEventArgs : EventArgs
    {
        /// <summary>
        /// Only GetMore or Messaging are produced by StatusBar, because any non-zero index maps to
        /// Messaging.
        /// </summary>
        private StatusBarIcon _icon;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="icon">The icon, that has been touched.</param>
        internal IconTouchedEventArgs(StatusBarIcon icon)
        {
            this._icon = icon;
        }

        /// <summary>
        /// Property to get the evvent's touched icon.
        /// </summary>
        public StatusBarIcon Icon
        {
            get
            {
                return this._icon;
            }
        }
    }
}
