/*
 * A text widget with an optional icon, given by image resource ID. ParseCommand reads SET_ICON and
 * CLEAR_ICON commands into the Icon property once the base widget has declined a command.
 * GetCommandsInternal adds icon commands after the text widget's own commands. New labels start
 * left aligned at 80×20.
 */
using System;
using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.Utils;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    [WidgetType(WidgetType.LABEL)]
    class Label : TextWidgetBase
    {
        internal const int DefaultWidth = 80;
        internal const int DefaultHeight = 20;

        private ObjectChangeMonitor<Image> _icon;

        /// <summary>
        /// You can use this constructor to add a new regular widget to a FormContainer.
        /// </summary>
        /// <param name="parent">The FormContainer to which this widget is added.</param>
        public Label(IWidgetContainer parent)
            : base(parent)
        {
            // The icon starts as null, and every change goes through OnModifiedObject so that
            // GetCommandsInternal can see it.
            _icon = new ObjectChangeMonitor<Image>(OnModifiedObject, null);
        }

        /// <summary>
        /// You can use this constructor to add a new tmp widget to a FormContainer.
        /// </summary>
        /// <param name="parent">The FormContainer to which this widget is added.</param>
        /// <param name="id">The widget id</param>
        /// <param name="name">The widget name (will be used for tooltips)</param>
        internal Label(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            _icon = new ObjectChangeMonitor<Image>(OnModifiedObject, null);
        }

        internal override HorizontalAlignment GetInitialTextAlign()
        {
            // Labels start left aligned. TextWidgetBase asks for this value while building its
            // alignment monitor.
            return HorizontalAlignment.LEFT;
        }



        public Image Icon
        {
            get { return _icon.Value; }
            set { _icon.Value = value; }
        }

        internal override System.Drawing.Size InitialSize
        {
            get { return new System.Drawing.Size(DefaultWidth, DefaultHeight); }
        }

        #region internal
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            // The base text widget tries first, and only commands it leaves unconsumed are tried
            // here.
            bool result = base.ParseCommand(data, startPos, out endPos, res);
            if (!result)
            {
                endPos = startPos;
                try //parse
                {
                    HermesFrontendCommand cmd = (HermesFrontendCommand)data[endPos++];
                    switch (cmd)
                    {
                        case HermesFrontendCommand.SET_ICON:
                            // Reads a two-byte resource ID after the command byte, which advances
                            // endPos past it, and wraps it in an Image.
                            Icon = new Image(CommandBlock.GetUShort(data, ref endPos));
                            result = true;
                            break;
                        case HermesFrontendCommand.CLEAR_ICON:
                            Icon = null;
                            result = true;
                            break;
                        default:
                            {
                                // Rewinds the command byte so endPos equals startPos and false
                                // tells the caller nothing was consumed.
                                endPos--;
                                break;
                            }
                    }//end switch
                }//end parse try
                catch (Exception e)
                {
                    // Any failure while reading, such as running past the end of the data, is
                    // wrapped with this widget attached.
                    throw new ParseWidgetException(this, "The command cannot be parsed --> Label", e);
                }
            }
            return result;
        }

        internal override ICommandList GetCommandsInternal(bool clear)
        {
            ICommandList cmdListOut = ProtocolFactory.CreateCommandList();

            // Base commands come first, so icon commands follow the text and alignment commands in
            // the output.
            ICommandList baseCmdList = base.GetCommandsInternal(clear);
            if (baseCmdList != null)
                cmdListOut.Add(baseCmdList);

            if (_icon.IsChanged)
            {
                // An icon set to null produces CLEAR_ICON only when clear is true. Without clear
                // nothing is emitted and the change stays pending.
                if (_icon.Value != null)
                {
                    cmdListOut.Add(ProtocolFactory.CreateCommand(CreateSetIconCommand((ushort)_icon.Value.ID)));
                }
                else
                {
                    if (clear)
                    {
                        cmdListOut.Add(ProtocolFactory.CreateCommand(CreateClearIconCommand()));
                    }
                }
                // Changes are accepted only when clear is true, so a call without clear reports
                // the same icon change again next time.
                if (clear)
                    _icon.AcceptChanges();
            }
            return cmdListOut;
        }

        /// <summary>
        /// Produces the SET_ICON byte followed by the icon ID written by CommandBlock.AddShort,
        /// three bytes in all.
        /// </summary>
        internal static IList<byte> CreateSetIconCommand(ushort idIcon)
        {
            List<byte> cmd = new List<byte>();

            cmd.Add((byte)HermesFrontendCommand.SET_ICON);
            CommandBlock.AddShort(idIcon, cmd);

            return cmd;
        }

        private IList<byte> CreateClearIconCommand()
        {
            // A one-byte command with no ID, since clearing needs no resource.
            return new byte[] { (byte)HermesFrontendCommand.CLEAR_ICON };
        }
        #endregion internal
    }
}
