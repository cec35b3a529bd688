using System;

namespace GALVONIA.ZalmetroDRV.Utils
{
    /// <summary>
    /// Telegram may stay null when the parameterless constructor is used.
    /// </summary>
    internal class ReceivedTelegramEventArgs : EventArgs
    {
        private ITelegram _tele = null;

        internal ReceivedTelegramEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceivedTelegramEventArgs"/> class.
        /// </summary>
        /// <param name="tele">The tele.</param>
        public ReceivedTelegramEventArgs(ITelegram tele)
        {
            _tele = tele;
        }

        /// <summary>
        /// Gets or sets the telegram.
        /// </summary>
        /// <value>The telegram.</value>
        public ITelegram Telegram
        {
            get { return _tele; }
            set { _tele = value; }
        }
    }

    internal class ReceivedTelegramType0EventArgs : ReceivedTelegramEventArgs
    {
        internal ReceivedTelegramType0EventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceivedTelegramType0EventArgs"/> class.
        /// </summary>
        /// <param name="tele">The tele.</param>
        public ReceivedTelegramType0EventArgs(ITelegramType0 tele)
            : base(tele)
        {
        }

        /// <summary>
        /// Gets the telegram.
        /// </summary>
        /// <value>The telegram.</value>
        public new ITelegramType0 Telegram
        {
            get
            {
                // Returns null if the base telegram was set to something that is not an
                // ITelegramType0.
                ITelegramType0 type0 = base.Telegram as ITelegramType0;
                return type0;
            }
        }
    }
}
