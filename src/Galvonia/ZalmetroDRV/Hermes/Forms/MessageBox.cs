/*
 * Shows a message box form on a Hermes device's frontend and reports how it was closed. The static
 * Show builds the box, records set commands for its text and buttons, stores the caller's state in
 * Tag and makes it visible. Set commands are stored by their first byte. When the frontend sends a
 * closed command for this box's ID, the callback gets the decoded reason and Tag, and then the box
 * destroys itself.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using System.Drawing;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.Utils;
using GALVONIA.ZalmetroDRV.Devices.Hermes;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    [FormType(FormType.MessageBox)]
    class MessageBox : Widget
    {
        ObjectChangeMonitor<string> _text;

        /// <summary>
        /// Shorthand that shows the ABORT button set with no state and no close callback.
        /// </summary>
        public static void Show(IHermesDevice device, string text)
        {
            Show(device, text, MessageBoxButtons.ABORT, null, null);
        }

        public static void Show(IHermesDevice device, string text, MessageBoxButtons buttons, object state, MessageBoxClosedCallback closedCallback)
        {
            // The constructor registers the form with the frontend before any property is set; a
            // device that is not a HermesDevice fails the cast there.
            MessageBox m = new MessageBox(device);
            m.Text = text;
            m.SetButtons(buttons);
            m.Tag = state;
            m.Show(closedCallback);
        }

        MessageBoxClosedCallback _closedCallback = null;

        internal MessageBox(IHermesDevice device)
            : base(((HermesDevice)device).Frontend, 0, "")
        {
            Parent.CreateForm(this);
            // Because the monitor starts at an empty string, setting Text to "" sends no text
            // command.
            _text = new ObjectChangeMonitor<string>(this.OnModifiedObject, string.Empty);
        }

        /// <summary>
        /// Starts hidden; Show makes it visible.
        /// </summary>
        internal override bool GetInitialVisibility()
        {
            return false;
        }

        internal new Frontend Parent
        {
            get
            {
                return ((Frontend)_parent);
            }
            set
            {
                if (value != null || value == null)
                    _parent = value;
                else
                    throw new ArgumentException("The parent's type of a widget must be derived from CompositeWidget.");
            }
        }


        /// <summary>
        /// Commands are stored by their first byte, so a later SetButtons or SetText replaces the
        /// earlier command for the same property. This throws once Destroy has cleared Parent.
        /// </summary>
        internal override ICommand AddSetCommand(IList<byte> data)
        {
            if (Parent == null)
                throw new Exception("The widgets parent have been destroyed so any further action can't be done.");

            ICommand newCommand = ProtocolLayer.ProtocolFactory.CreateCommand(data);

            byte propId = data[0];
            _setCommands[propId] = newCommand;
            return newCommand;
        }

        #region Widget Members

        public override void Destroy()
        {
            // The Parent check makes a second call do nothing. The first call marks the ID with
            // the provider, passes a destroy command block to the frontend and clears Parent.
            if (Parent != null)
            {
                if (IDProvider != null)
                    IDProvider.MarkID(ID);
                Parent.DestroyForm(this, HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, ID, new byte[] { 0x14 }));
                Parent = null;
            }
        }

        #endregion

        internal void SetButtons(MessageBoxButtons buttons)
        {
            byte[] data = new byte[2];
            data[0] = 0x31;
            data[1] = (byte)buttons;
            AddSetCommand(data);
        }

        internal string Text
        {
            get
            {
                return _text.Value;
            }
            set
            {
                if (value != _text.Value)
                {
                    _text.Value = value;
                    SetText(Text);
                }
            }
        }

        private void SetText(string text)
        {
            this.AddSetCommand(TextWidgetBase.CreateSetTextCommand(text));
        }

        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            // Blocks for another ID are declined with false; any block with this ID returns true,
            // even one with an unhandled property code.
            if (this.ID != data.ID)
                return false;            

            DataPackageView package = data.CommandData;
            byte propertyCode = package[0];

            switch ((HermesDrvCommandCodes)propertyCode)
            {
                case HermesDrvCommandCodes.FRONTEND_FRONTEND_CLOSED:
                    {
                        if (_closedCallback != null)
                        {
                            // The reason is little-endian in bytes 1 and 2: bytes 0x02 and 0x01
                            // give 0x0102, which is 258.
                            ushort reason = package[2]; reason <<= 8; reason |= package[1];
                            _closedCallback((MessageBoxCloseReason)reason, this.Tag);
                        }

                        // The callback runs before Destroy, while Parent is still set, and the box
                        // is destroyed even when no callback was given.
                        this.Destroy();
                        break;
                    }
                default:
                    break;
            }

            return true;
        }

        internal virtual void Show(MessageBoxClosedCallback closedCallback)
        {
            // Stored before Visible is set, so a close reported afterwards finds the callback.
            _closedCallback = closedCallback;

            this.Visible = true;
        }

        internal override Size InitialSize { get { return new Size(70, 30); } }
    }
}
