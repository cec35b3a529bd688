/*
 * Models a two-state button on the Hermes frontend. Its checked state and icon live in change
 * monitors that report modifications through OnModifiedObject. Unlike Textbox, the setters here
 * queue nothing themselves. Instead, GetCommandsInternal turns the monitored values, plus the
 * lazily built click actions, into frontend commands. ParseCommand maps SET_ICON, CLEAR_ICON and
 * CHECK bytes back onto the properties. DecodeReceivedCommandBlock applies state changes reported
 * by the device and raises Click.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Serialization;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

using GALVONIA.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    [WidgetType(WidgetType.TOGGLEBUTTON)]
    class ToggleButton : TextWidgetBase
    {
        #region -- Attributes

        internal const int DefaultWidth = 20;
        internal const int DefaultHeight = 20;

        /// <summary>
        /// Both monitors are created with OnModifiedObject as their change callback.
        /// </summary>
        ObjectChangeMonitor<Hermes.Resources.Image> _icon;
        ObjectChangeMonitor<bool> _state;

        /// <summary>
        /// Stays null until OnClickedActions is first read.
        /// </summary>
        EventActions _clickedActions = null;
        #endregion

        #region -- Ctor

        public ToggleButton(IWidgetContainer parent)
            : base(parent)
        {
            _state = new ObjectChangeMonitor<bool>(OnModifiedObject, false);
            _icon = new ObjectChangeMonitor<Hermes.Resources.Image>(OnModifiedObject, null);
        }

        internal ToggleButton(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            _state = new ObjectChangeMonitor<bool>(OnModifiedObject, false);
            _icon = new ObjectChangeMonitor<Hermes.Resources.Image>(OnModifiedObject, null);
        }

        #endregion

        /// <summary>
        /// Raised only when the device reports a state change. Setting Checked from code does not
        /// raise it.
        /// </summary>
        public event EventHandler Click;

        #region -- Initial Sizeetc.

        internal override System.Drawing.Size InitialSize
        {
            get
            {
                return new System.Drawing.Size(ToggleButton.DefaultWidth, ToggleButton.DefaultHeight);
            }
        }

        #endregion

        #region -- Commands

        /// <summary>
        /// Setting Checked only updates the monitor; the CHECK command is produced later, in
        /// GetCommandsInternal.
        /// </summary>
        public bool Checked
        {
            get { return _state.Value; }
            set
            {
                _state.Value = value;
            }
        }

        public Hermes.Resources.Image Icon
        {
            get { return _icon.Value; }
            set
            {
                _icon.Value = value;
            }
        }

        /// <summary>
        /// Returns false for blocks addressed to other widgets. It returns true for any block with
        /// this ID, whether or not the command is handled.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (ID != data.ID)
                return false;

            var cmdData = data.CommandData;
            switch ((HermesToHostCommand)cmdData[0])
            {
                case HermesToHostCommand.TOGGLEBUTTON_STATE_CHANGED_EVENT:
                    // Any nonzero byte means checked. The state is stored with ForceValue instead
                    // of the Checked setter, and Click fires afterwards, so handlers already see
                    // the new Checked value.
                    bool newState = (cmdData[1] == 0 ? false : true);
                    _state.ForceValue(newState);
                    if (Click != null)
                        Click(this, EventArgs.Empty);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Follows the same contract as the base: returns true with endPos after the consumed
        /// bytes, or false with endPos equal to startPos.
        /// </summary>
        internal override bool ParseCommand(System.Collections.Generic.IList<byte> data, int startPos, out int endPos, GALVONIA.ZalmetroDRV.Hermes.Resources.IResources res)
        {
            bool bRes = base.ParseCommand(data, startPos, out endPos, res);
            if (!bRes)
            {
                endPos = startPos;
                try
                {
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.SET_ICON:
                            // Reads a 16-bit unsigned icon ID and moves endPos past it.
                            Icon = new GALVONIA.ZalmetroDRV.Hermes.Resources.Image(CommandBlock.GetUShort(data, ref endPos));
                            bRes = true;
                            break;
                        case HermesFrontendCommand.CLEAR_ICON:
                            Icon = null;
                            bRes = true;
                            break;
                        case HermesFrontendCommand.CHECK:
                            Checked = (data[endPos++] == 0 ? false : true);
                            bRes = true;
                            break;
                        default:
                            // Steps back over the unknown command byte so that nothing counts as
                            // consumed.
                            endPos--;
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw new ParseWidgetException(this, "The command cannot be parsed --> HToggleButton", e);
                }
            }
            return bRes;
        }

        /// <summary>
        /// Adds, in this order: the base commands, then any click-action commands, then the state
        /// command, then the icon command.
        /// </summary>
        internal override ICommandList GetCommandsInternal(bool clear)
        {
            var cmds = base.GetCommandsInternal(clear);

            GALVONIA.ZalmetroDRV.Utils.ICommandList h = OnClickedActions.GetCommands(clear);
            if (h != null)
                cmds.Add(h);

            // With clear false, the block always runs and emits CHECK only when checked, leaving
            // change tracking untouched. With clear true, the block runs only on a change, emits
            // CHECK with the current value (true or false), and then accepts the change.
            if (_state.IsChanged || (!clear))
            {
                if (clear || _state.Value)
                {
                    cmds.Add(ProtocolFactory.CreateCommand(CreateCheckCommand(_state.Value)));
                }

                if (clear)
                    _state.AcceptChanges();
            }

            // With clear false, SET_ICON is emitted whenever an icon is set. With clear true, a
            // change emits SET_ICON, or CLEAR_ICON when the icon is null, and is then accepted.
            if (_icon.IsChanged || (!clear))
            {
                if (_icon.Value != null)
                {
                    cmds.Add(ProtocolFactory.CreateCommand(CreateSetIconCommand((ushort)_icon.Value.ID)));
                }
                else
                {
                    if (clear)
                    {
                        cmds.Add(ProtocolFactory.CreateCommand(CreateClearIconCommand()));
                    }
                }

                if(clear)
                    _icon.AcceptChanges();
            }

            return cmds;
        }

        /// <summary>
        /// CHECK followed by 0x01 for checked or 0x00 for unchecked.
        /// </summary>
        internal static IList<byte> CreateCheckCommand(bool state)
        {
            return new List<byte> { (byte)HermesFrontendCommand.CHECK, (byte)(state ? 0x01 : 0x00) };
        }

        /// <summary>
        /// SET_ICON followed by the 16-bit icon ID.
        /// </summary>
        internal static IList<byte> CreateSetIconCommand(ushort idIcon)
        {
            var p = new List<byte>();
            p.Add((byte)HermesFrontendCommand.SET_ICON);
            CommandBlock.AddShort(idIcon, p);
            return p;
        }

        /// <summary>
        /// A single CLEAR_ICON byte.
        /// </summary>
        private IList<byte> CreateClearIconCommand()
        {
            return new byte[] { (byte)HermesFrontendCommand.CLEAR_ICON };
        }

        /// <summary>
        /// A command whose raw data is the fixed one-byte payload 0x01. Sensitive always reads
        /// false and ignores writes, and assigning RawData throws NotSupportedException.
        /// </summary>
        internal class StateChangedCommand : GALVONIA.ZalmetroDRV.Utils.ICommand, GALVONIA.ZalmetroDRV.Serialization.ISerialization
        {
            #region IHermesCommand Members

            const byte _clickedCmd = 0x01;

            byte[] _rawData = new byte[] { _clickedCmd };

            #region ICommand Members

            public bool Sensitive
            {
                get
                {
                    return false;
                }
                set
                {
                }
            }

            public byte[] RawData
            {
                get
                {
                    return _rawData;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public int RawDataLength
            {
                get
                {
                    return _rawData.Length;
                }
            }

            #endregion

            #endregion

            #region ISerialization Members

            public bool InitFromXmlNode(XmlElement node)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public XmlElement ToXmlNode(bool bEncodeBinToBase64)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            #endregion
        }

        /// <summary>
        /// Built on first access, with the reset and add-block command codes for the clicked event.
        /// </summary>
        internal EventActions OnClickedActions
        {
            get
            {
                if (_clickedActions == null)
                    _clickedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
                return _clickedActions;
            }
        }

        #endregion
    }
}
