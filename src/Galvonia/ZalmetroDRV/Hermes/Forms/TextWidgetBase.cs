/*
 * A base for widgets that show text. It keeps the text, the text ID, the horizontal and vertical
 * alignment and the autowrap mode in change monitors, and turns each real change into a set
 * command through AddSetCommand. Text and text ID exclude each other: setting one clears the other
 * without a command. ParseCommand reads the same commands from resource data, applies them through
 * the setters and records which of alignment, vertical alignment and autowrap were set that way.
 */
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.Utils;
using System;
using System.Collections.Generic;
using NLog;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    abstract class TextWidgetBase : Widget
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.Hermes.Forms.WidgetWithText");
        internal const HorizontalAlignment DefaultTextAlignment = HorizontalAlignment.CENTER;  
        internal const VerticalAlignment DefaultVerticalTextAlignment = VerticalAlignment.CENTER;
        internal const AutowrapMode DefaultAutowrapMode = AutowrapMode.NONE;

        private ObjectChangeMonitor<string> _text;
        private ObjectChangeMonitor<ushort?> _textId;
        private ObjectChangeMonitor<HorizontalAlignment> _textAlignment;
        private ObjectChangeMonitor<VerticalAlignment> _verticalTextAlignment;
        private ObjectChangeMonitor<AutowrapMode> _autowrapMode;
        /// <summary>
        /// These three flags are set only in ParseCommand and never reset here.
        /// </summary>
        private bool alignmentSetDuringParsing = false;
        private bool verticalAlignmentSetDuringParsing = false;
        private bool autoWrapSetDuringParsing = false;

        public TextWidgetBase(IWidgetContainer parent)
            : base(parent)
        {
            InitProperties();
        }


        internal TextWidgetBase(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            InitProperties();
        }

        private void InitProperties()
        {
            // Called from both constructors. The initial-value getters are virtual, so an override
            // runs before the derived constructor body and must not rely on its fields.
            _textId = new ObjectChangeMonitor<ushort?>(new ObjectChangeMonitor<ushort?>.ModifiedDelegate(OnModifiedObject), null);
            _text = new ObjectChangeMonitor<string>(new ObjectChangeMonitor<string>.ModifiedDelegate(OnModifiedObject), string.Empty);
            _textAlignment = new ObjectChangeMonitor<HorizontalAlignment>(new ObjectChangeMonitor<HorizontalAlignment>.ModifiedDelegate(OnModifiedObject), GetInitialTextAlign());
            _verticalTextAlignment = new ObjectChangeMonitor<VerticalAlignment>(new ObjectChangeMonitor<VerticalAlignment>.ModifiedDelegate(OnModifiedObject), GetInitialVerticalTextAlign());
            _autowrapMode = new ObjectChangeMonitor<AutowrapMode>(new ObjectChangeMonitor<AutowrapMode>.ModifiedDelegate(OnModifiedObject), GetInitialAutowrapMode());
        }

        internal virtual HorizontalAlignment GetInitialTextAlign()
        {
            return DefaultTextAlignment;
        }

        internal virtual VerticalAlignment GetInitialVerticalTextAlign()
        {
            return DefaultVerticalTextAlignment;
        }

        internal virtual AutowrapMode GetInitialAutowrapMode()
        {
            return DefaultAutowrapMode;
        }

        /// <summary>
        /// Clears the text ID, then queues a set-text command only if the text really changed.
        /// AcceptChanges resets the flag, so assigning "A" twice queues just one command.
        /// </summary>
        public virtual string Text
        {
            get
            {
                return _text.Value;
            }
            set
            {
                _textId.Value = null;
                _text.Value = value;
                if (_text.IsChanged)
                {
                    SetText(Text);
                    _text.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Widens the stored ushort to int, with null meaning no text ID is set.
        /// </summary>
        public virtual int? TextId
        {
            get
            {
                ushort? l = _textId.Value;
                return ((l == null) ? null : new Nullable<int>((int)l.Value));
            }
            // Clears the stored text first. A null or negative value then throws, and only a
            // changed ID queues a set-text-by-ID command.
            set
            {
                ushort? l = null;
                _text.Value = null;
                if ((value == null) || (value.Value < 0) || (value.Value > 65536))
                    throw new ArgumentOutOfRangeException("TextId must be between 0 and 65536");
                l = (ushort)value.Value;
                _textId.Value = l;
                if ((_textId.IsChanged) && (_textId.Value != null))
                {
                    SetTextById(_textId.Value.Value);
                    _textId.AcceptChanges();
                }
            }
        }

        private void SetText(string text)
        {
            AddSetCommand(CreateSetTextCommand(text));
        }

        private void SetTextById(ushort idText)
        {
            AddSetCommand(CreateSetTextByIdCommand(idText));
        }

        internal bool AlignmentSetDuringParsing
        {
            get
            {
                return alignmentSetDuringParsing;
            }
        }

        internal bool VerticalAlignmentSetDuringParsing
        {
            get
            {
                return verticalAlignmentSetDuringParsing;
            }
        }

        internal bool AutowrapSetDuringParsing
        {
            get
            {
                return autoWrapSetDuringParsing;
            }
            private set
            {
                autoWrapSetDuringParsing = value;
            }
        }

        public HorizontalAlignment TextAlignment
        {
            get
            {
                return _textAlignment.Value;
            }
            set
            {
                // Only a differing value reaches the monitor and queues a command; the same holds
                // for vertical alignment and autowrap below.
                if (value != _textAlignment.Value)
                {
                    _textAlignment.Value = value;
                    SetTextAlignment(TextAlignment);
                }
            }
        }

        public VerticalAlignment VerticalTextAlignment
        {
            get
            {
                return _verticalTextAlignment.Value;
            }
            set
            {
                if (value != _verticalTextAlignment.Value)
                {
                    _verticalTextAlignment.Value = value;
                    SetVerticalTextAlignment(VerticalTextAlignment);
                }
            }
        }

        public virtual AutowrapMode AutowrapMode
        {
            get
            {
                return _autowrapMode.Value;
            }
            set
            {
                if (value != _autowrapMode.Value)
                {
                    _autowrapMode.Value = value;
                    SetAutowrapMode(AutowrapMode);
                }
            }
        }

        private void SetTextAlignment(HorizontalAlignment textAlignment)
        {
            AddSetCommand(CreateSetTextAlignmentCommand(textAlignment));
        }

        private void SetVerticalTextAlignment(VerticalAlignment verticalTextAlignment)
        {
            AddSetCommand(CreateSetVerticalTextAlignmentCommand(verticalTextAlignment));
        }

        private void SetAutowrapMode(AutowrapMode autowrapMode)
        {
            AddSetCommand(CreateSetAutowrapModeCommand(autowrapMode));
        }

        /// <summary>
        /// Layout: the command code byte, then the text as encoded by CommandBlock.AddText.
        /// </summary>
        internal static IList<byte> CreateSetTextCommand(string text)
        {
            List<byte> cmd = new List<byte>();
            cmd.Add((byte)HermesFrontendCommand.SET_TEXT);
            CommandBlock.AddText(cmd, text);
            return cmd;
        }

        /// <summary>
        /// Layout: the command code byte, then the 16-bit ID written by CommandBlock.AddShort.
        /// </summary>
        internal static IList<byte> CreateSetTextByIdCommand(ushort idText)
        {
            List<byte> cmd = new List<byte>();
            cmd.Add((byte)HermesFrontendCommand.SET_TEXT_BY_ID);
            CommandBlock.AddShort(idText, cmd);
            return cmd;
        }

        /// <summary>
        /// Layout: two bytes, the command code and the enum value. The vertical alignment and
        /// autowrap builders follow the same layout.
        /// </summary>
        internal static IList<byte> CreateSetTextAlignmentCommand(HorizontalAlignment textAlignment)
        {
            List<byte> cmd = new List<byte>();
            cmd.Add((byte)HermesFrontendCommand.SET_ALIGNMENT);
            cmd.Add((byte)textAlignment);
            return cmd;
        }

        internal static IList<byte> CreateSetVerticalTextAlignmentCommand(VerticalAlignment verticalTextAlignment)
        {
            List<byte> cmd = new List<byte>();
            cmd.Add((byte)HermesFrontendCommand.SET_VERTICAL_ALIGNMENT);
            cmd.Add((byte)verticalTextAlignment);
            return cmd;
        }

        internal static IList<byte> CreateSetAutowrapModeCommand(AutowrapMode autowrapMode)
        {
            List<byte> cmd = new List<byte>();
            cmd.Add((byte)HermesFrontendCommand.SET_AUTOWRAP);
            cmd.Add((byte)autowrapMode);
            return cmd;
        }

        /// <summary>
        /// The base parser gets the first try, and its result stands if it handles the command.
        /// Otherwise the byte at startPos is the code, and each known case consumes its operand
        /// through the setter. For example, SET_ALIGNMENT with one value byte at startPos 4 ends at
        /// 6. Any exception while reading, such as running past the data, is wrapped in a
        /// ParseWidgetException.
        /// </summary>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            bool isParsed = base.ParseCommand(data, startPos, out endPos, res);
            if (!isParsed)
            {
                endPos = startPos;
                try
                {
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.SET_TEXT:
                            // Going through the Text setter also clears the text ID and queues a
                            // set-text command.
                            Text = CommandBlock.GetText(data, endPos, out endPos);
                            isParsed = true;
                            break;
                        case HermesFrontendCommand.SET_ALIGNMENT:
                            TextAlignment = (HorizontalAlignment)data[endPos++];
                            alignmentSetDuringParsing = true;
                            isParsed = true;
                            break;
                        case HermesFrontendCommand.SET_VERTICAL_ALIGNMENT:
                            VerticalTextAlignment = (VerticalAlignment)data[endPos++];
                            verticalAlignmentSetDuringParsing = true;
                            isParsed = true;
                            break;
                        case HermesFrontendCommand.SET_AUTOWRAP:
                            AutowrapMode = (AutowrapMode)data[endPos++];
                            AutowrapSetDuringParsing = true;
                            isParsed = true;
                            break;
                        default:
                            // Steps back over the unknown code, so endPos equals startPos and
                            // false is returned.
                            endPos--;
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw new ParseWidgetException(this, "The command cannot be parsed --> WidgetWidthText", e);
                }
            }
            return isParsed;
        }
    }
}
