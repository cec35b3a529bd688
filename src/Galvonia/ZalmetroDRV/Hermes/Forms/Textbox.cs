/*
 * Models a text input widget on the Hermes frontend and keeps the host's copy of its state in step
 * with the device. Property setters store new values in change monitors and queue the matching
 * frontend command bytes through AddSetCommand. ParseCommand replays such command bytes back onto
 * the same properties. Text typed on the device arrives as TEXT_CHANGED_EVENT packets.
 * DecodeReceivedCommandBlock collects these in a byte buffer across calls and decodes them as
 * UTF-8 once the packet flagged LAST arrives. Text and TextId exclude each other, because each
 * setter clears the other.
 */
using System;
using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Serialization;
using GALVONIA.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    [WidgetType(WidgetType.TEXTBOX)]
    class Textbox : TextWidgetBase
    {
        /// <summary>
        /// InitialSize uses these dimensions for a newly created textbox.
        /// </summary>
        internal const int DefaultWidth = 70;
        internal const int DefaultHeight = 20;

        /// <summary>
        /// Holds either literal text or a resource text ID. Each setter nulls the other, so after
        /// any setter runs at most one of _text and _textId is non-null.
        /// </summary>
        private ObjectChangeMonitor<string> _text;
        private ObjectChangeMonitor<ushort?> _textId;
        private ObjectChangeMonitor<TextboxMode> _mode;
        private ObjectChangeMonitor<TextboxPostbackBehavior> _postbackBehavior;
        private ObjectChangeMonitor<int> _maxLength;
        /// <summary>
        /// Collects the UTF-8 bytes of a text-change event that is split over several packets. It
        /// keeps its contents between DecodeReceivedCommandBlock calls until a packet flagged FIRST
        /// clears it.
        /// </summary>
        private List<byte> _buffer = new List<byte>();

        public Textbox(IWidgetContainer parent)
            : base(parent)
        {
            // Both constructors set the same starting state: free-text mode, no postback behavior,
            // empty text and no text ID.
            _mode = new ObjectChangeMonitor<TextboxMode>(TextboxMode.FREE_TEXT);
            _postbackBehavior = new ObjectChangeMonitor<TextboxPostbackBehavior>(TextboxPostbackBehavior.NONE);
            _maxLength = new ObjectChangeMonitor<int>(Textbox.DefaultHeight);

            _text = new ObjectChangeMonitor<string>("");
            _textId = new ObjectChangeMonitor<ushort?>(null);
        }

        internal Textbox(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            // Sets the same initial state as the public constructor; this overload also passes an
            // explicit id and name to the base.
            _mode = new ObjectChangeMonitor<TextboxMode>(TextboxMode.FREE_TEXT);
            _postbackBehavior = new ObjectChangeMonitor<TextboxPostbackBehavior>(TextboxPostbackBehavior.NONE);
            _maxLength = new ObjectChangeMonitor<int>(Textbox.DefaultHeight);

            _text = new ObjectChangeMonitor<string>("");
            _textId = new ObjectChangeMonitor<ushort?>(null);
        }

        #region -- Initial Size etc.

        /// <summary>
        /// Textbox content is right-aligned by default.
        /// </summary>
        internal override HorizontalAlignment GetInitialTextAlign()
        {
            return HorizontalAlignment.RIGHT;
        }

        internal override System.Drawing.Size InitialSize
        {
            get
            {
                return new System.Drawing.Size(Textbox.DefaultWidth, Textbox.DefaultHeight);
            }
        }

        #endregion

        #region -- ParseCommand

        /// <summary>
        /// The base class gets the first chance to handle the command. Only if it declines is the
        /// command byte read here. For example, bytes [SET_MODE, 2] at startPos 10 read the command
        /// at 10, read the mode from 11, and return true with endPos 12. An unknown command returns
        /// false with endPos equal to startPos.
        /// </summary>
        internal override bool ParseCommand(System.Collections.Generic.IList<byte> data, int startPos, out int endPos, GALVONIA.ZalmetroDRV.Hermes.Resources.IResources res)
        {
            bool bRes = base.ParseCommand(data, startPos, out endPos, res);
            if (!bRes)
            {
                // Starts again from startPos, because the base call may have moved endPos even
                // though it did not handle the command.
                endPos = startPos;
                try
                {
                    switch (((HermesFrontendCommand)data[endPos++]))
                    {
                        case HermesFrontendCommand.APPEND_TEXT:
                            // This goes through the Text setter. The concatenated result is
                            // therefore queued as a full SET_TEXT command rather than as
                            // APPEND_TEXT, and any text ID is dropped.
                            Text += CommandBlock.GetText(data, endPos, out endPos);
                            bRes = true;
                            break;
                        case HermesFrontendCommand.SET_TEXT:
                            Text = CommandBlock.GetText(data, endPos, out endPos);
                            bRes = true;
                            break;
                        case HermesFrontendCommand.CLEAR:
                            Text = "";
                            bRes = true;
                            break;
                        case HermesFrontendCommand.SET_MAXLENGTH:
                            // GetShort moves endPos past the two-byte value. The MaxLength setter
                            // then rejects anything outside 0..255 with
                            // ArgumentOutOfRangeException, which the catch below wraps.
                            MaxLength = CommandBlock.GetShort(data, ref endPos);
                            bRes = true;
                            break;
                        case HermesFrontendCommand.SET_MODE:
                            // The mode byte is cast without a range check. The setter queues a
                            // command only when the value differs from the current mode.
                            Mode = (TextboxMode)data[endPos++];
                            bRes = true;
                            break;
                        case HermesFrontendCommand.SET_POSTBACK_BEHAVIOR:
                            PostbackBehavior = (TextboxPostbackBehavior)data[endPos++];
                            bRes = true;
                            break;
                        default:
                            // Steps back over the unknown command byte so that endPos equals
                            // startPos and the false result tells the caller nothing was consumed.
                            endPos--;
                            break;
                    }
                }
                catch(Exception e)
                {
                    // Any failure, such as reading past the end of truncated data, is rethrown
                    // wrapped with this widget attached.
                    throw new ParseWidgetException(this, "The command cannot be parsed --> Textbox", e);
                }
            }           
            return bRes;
        }

        #endregion

        #region -- Commands

        /// <summary>
        /// The setter queues a SET_TEXT command every time, even when the value is unchanged. The
        /// command is built from the new value before it is stored.
        /// </summary>
        public override string Text
        {
            get { return _text.Value; }
            set
            {
                _textId.Value = null;
                AddSetCommand(CreateSetTextCommand(value));
                _text.Value = value;
            }
        }

        /// <summary>
        /// The getter widens the stored ushort to int. In the setter, a null value fails both
        /// comparisons and so throws.
        /// </summary>
        public override int? TextId
        {
            get { return (_textId.Value == null)? null : (int?)_textId.Value; }
            set
            {
                _text.Value = null;
                if ((value >= 0) && (value <= 65536))
                {
                    _textId.Value = (ushort)value.Value;
                    AddSetCommand(CreateSetTextByIdCommand((ushort)value.Value));
                }
                else
                {
                    throw new ArgumentOutOfRangeException("TextIt must be between 0 and 65536");
                }
            }
        }

        /// <summary>
        /// Hidden from editors. A textbox never wraps, so this always reads NONE and writes are
        /// ignored.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override AutowrapMode AutowrapMode
        {
            get { return Forms.AutowrapMode.NONE; }
            set { }
        }

        /// <summary>
        /// The result is the SET_TEXT byte followed by whatever CommandBlock.AddText writes for the
        /// string. These factory helpers build a fresh list on each call and touch no widget state.
        /// </summary>
        internal static IList<byte> CreateSetTextCommand(string text)
        {
            var p = new List<byte>();
            p.Add((byte)HermesFrontendCommand.SET_TEXT);
            CommandBlock.AddText(p, text);
            return p;
        }

        /// <summary>
        /// The result is the SET_TEXT_BY_ID byte followed by the 16-bit ID, as written by AddShort.
        /// </summary>
        internal static IList<byte> CreateSetTextByIdCommand(UInt16 idText)
        {
            var p = new List<byte>();
            p.Add((byte)HermesFrontendCommand.SET_TEXT_BY_ID);
            CommandBlock.AddShort(idText, p);
            return p;
        }

        internal static IList<byte> CreateClearCommand()
        {
            return new List<byte> { (byte)HermesFrontendCommand.CLEAR };
        }

        /// <summary>
        /// Same layout as CreateSetTextCommand, but with the APPEND_TEXT command byte.
        /// </summary>
        internal static IList<byte> CreateAppendTextCommand(string text)
        {
            var p = new List<byte>();
            p.Add((byte)HermesFrontendCommand.APPEND_TEXT);
            CommandBlock.AddText(p, text);
            return p;
        }

        /// <summary>
        /// The setter stores the value and queues SET_MODE only when the mode actually changes, so
        /// repeated assignments of the same mode send nothing.
        /// </summary>
        public TextboxMode Mode
        {
            get { return _mode.Value; }
            set
            {
                if (_mode.Value != value)
                {
                    _mode.Value = value;
                    AddSetCommand(CreateSetModeCommand((byte)value));
                }
            }
        }

        /// <summary>
        /// A two-byte command: SET_MODE followed by the mode value.
        /// </summary>
        internal static IList<byte> CreateSetModeCommand(byte mode)
        {
            return new List<byte> { (byte)HermesFrontendCommand.SET_MODE, mode };
        }

        /// <summary>
        /// Follows the same rule as Mode: a command is queued only on a real change.
        /// </summary>
        public TextboxPostbackBehavior PostbackBehavior
        {
            get { return _postbackBehavior.Value; }
            set
            {
                if (_postbackBehavior.Value != value)
                {
                    _postbackBehavior.Value = value;
                    AddSetCommand(CreateSetPostbackBehaviorCommand((byte)value));
                }
            }
        }

        internal static IList<byte> CreateSetPostbackBehaviorCommand(byte postbackBehavior)
        {
            return new List<byte> { (byte)HermesFrontendCommand.SET_POSTBACK_BEHAVIOR, postbackBehavior };
        }

        /// <summary>
        /// Set/get der maximal zulässigen Anzahl von Zeichen eines Textes. 
        /// <para>
        /// Minimalwert: 0, Maximalwert: 255
        /// </para>
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength.Value; }
            set
            {
                // Values outside 0..255 are rejected before anything is queued or stored.
                if ((value > 0xFF) || (value < 0))
                    throw new ArgumentOutOfRangeException("MaxLength", "Min=0, max=0xFF");

                if (_maxLength.Value != value)
                {
                    // The command is queued before the stored value changes. The range check above
                    // means the byte cast loses nothing; for example, 200 stays 200.
                    AddSetCommand(CreateSetMaxLengthCommand((byte)value));
                    _maxLength.Value = value;
                }
            }
        }

        /// <summary>
        /// Accepts a UInt16 and writes it with AddShort, so the length takes a two-byte field after
        /// the command byte even though MaxLength caps it at 255.
        /// </summary>
        internal static IList<byte> CreateSetMaxLengthCommand(UInt16 length)
        {
            var p = new List<byte>();
            p.Add((byte)HermesFrontendCommand.SET_MAXLENGTH);
            CommandBlock.AddShort(length, p);
            return p;
        }

        /// <summary>
        /// Queues SET_FOCUS, then looks for the nearest Frontend ancestor and has it gather its
        /// fixed outgoing commands.
        /// </summary>
        public void SetFocus()
        {
            AddSetCommand(CreateSetFocusCommand());

            // Walks up the Parent chain until it finds a Frontend. If there is no Frontend
            // ancestor, the focus command is only queued.
            var c = Parent;
            while ((c != null) && (!(c is Frontend)))
                c = c.Parent;

            if (c != null)
            {
                var f = (Frontend)c;
                f.GatherFixedOutCommands();
            }
        }

        internal static IList<byte> CreateSetFocusCommand()
        {
            return new List<byte> { (byte)HermesFrontendCommand.SET_FOCUS };
        }

        /// <summary>
        /// Ignores blocks addressed to other widgets by returning false. Any block with this
        /// widget's ID returns true, even when its command is not handled below.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (ID != data.ID)
                return false;

            var cmdData = data.CommandData;
            switch ((HermesToHostCommand)cmdData[0])
            {
                case HermesToHostCommand.TEXT_CHANGED_EVENT:
                    {
                        // Packet layout: byte 0 is the command, byte 1 holds the FIRST/LAST flags,
                        // byte 2 is the payload length, and the payload starts at index 3. For
                        // example, flags 1 with length 4 followed by flags 2 with length 2 leave 6
                        // bytes in the buffer, decoded on the second packet.
                        var p = (TextPackage)cmdData[1];
                        if ((p & TextPackage.FIRST) != 0)
                            _buffer.Clear();

                        _buffer.AddRange(cmdData.GetSubView(3, cmdData[2]));

                        // Only the LAST packet turns the buffered bytes into text. The buffer is
                        // not cleared here; the next FIRST packet clears it.
                        if ((p & TextPackage.LAST) != 0)
                        {
                            var ut8Convert = new System.Text.UTF8Encoding();
                            _text.Value = ut8Convert.GetString(_buffer.ToArray(), 0, _buffer.Count);
                            // Device-originated text is accepted in its monitor directly,
                            // bypassing the Text setter, so no SET_TEXT command is queued back to
                            // the device.
                            _text.AcceptChanges();
                        }
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Bit flags, so one packet can carry both; a value of 3 means the whole text fits in a
        /// single packet.
        /// </summary>
        private enum TextPackage : byte
        {
            FIRST = 0x01,
            LAST = 0x02,
        }

        #endregion
    }
}
