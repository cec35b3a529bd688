/*
 * A popup form reacts to one frontend notice of its own: a received block for its ID whose first
 * command byte is the popup-cancelled code hides the form and raises PopupCancelled. Any other
 * command goes to the base form's decoding.
 */
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using System;
using System.Drawing;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    [FormType(FormType.Popup)]
    class PopupForm : Form
    {
        public event EventHandler PopupCancelled;

        #region Construction

        public PopupForm(IHermesDevice device) : base(device) { }

        internal PopupForm(IFrontend frontend, int id, string name) : base(frontend, id, name) { }

        #endregion Construction

        /// <summary>
        /// Returns false only when the block is addressed to another ID. Any matching block counts
        /// as handled, because the base decoder's result is ignored.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (ID != data.ID)
                return false;

            DataPackageView dataCommand = data.CommandData;
            switch (dataCommand[0])
            {
                case FormCommand.POPUP_CANCELLED:
                    OnPopupCancelled();
                    break;

                default:
                    base.DecodeReceivedCommandBlock(data);
                    break;
            }
            return true;
        }

        internal override Size InitialSize
        {
            get
            {
                return new Size(DefaultWidth, DefaultHeight);
            }
        }

        /// <summary>
        /// Hides the form before raising the event, so handlers already see it invisible.
        /// </summary>
        private void OnPopupCancelled()
        {
            ForceVisible(false);
            if (PopupCancelled != null)
                PopupCancelled(this, EventArgs.Empty);
        }


        // Default width and height of a popup
        internal const int DefaultWidth = 100;
        internal const int DefaultHeight = 100;
    }
}
