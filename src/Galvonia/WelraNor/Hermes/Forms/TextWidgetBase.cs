using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Hermes.Data;
using System.Drawing;
using GALVONIA.Utils;
using BitMiracle.LibTiff.Classic;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    [WidgetType(WidgetType.FIELD)]
    [WidgetType(WidgetType.LABEL)]
    abstract partial class TextWidgetBase : Widget
    {
        private ObjectChangeMonitor<HorizontalAlignment> _halignText;
        private ObjectChangeMonitor<VerticalAlignment> _valignText;
        private ObjectChangeMonitor<string> _textMonitor;
        private ObjectChangeMonitor<int?> _textFormatId;
        private int _nrDigits;
        private ObjectChangeMonitor<Color> _inactiveTextColor;
        private ObjectChangeMonitor<Color> _inactiveBackColor;
        protected ObjectChangeMonitor<sbyte> _fontSize;
        /// <summary>
        /// TextSize is stored as a factor of ten percent, so the default of 12 means 120 percent;
        /// only the difference from TextSizeFactor reaches the terminal as the font size.
        /// </summary>
        private int _textSize = TextSizeFactor; //this is the factor to be multiplied by 100 => 12/10 = 120%
        internal const int TextSizeFactor = 12;
        private const int DefaultNrDigits = 12;
        protected bool _fontSizeChanged;

        /// <summary>
        /// You can use this constructor to create a widget which is cached on the Client side. The widget value
        /// will remain the same even if you turn off the client.
        /// </summary>
        /// <param name="parent"></param>
        protected TextWidgetBase(IWidgetContainer parent)
            : base(parent)
        {
            InitFields();
        }

        /// <summary>
        /// You can use this constructor to create a widget which is not cached on the Client side. The widget value will be
        /// lost if you turn off the client.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        protected TextWidgetBase(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            InitFields();
        }

        /// <summary>
        /// Shared by both constructors so the two creation paths start from the same monitored
        /// defaults; each monitor reports changes through OnModifiedObject.
        /// </summary>
        private void InitFields()
        {
            _halignText = new ObjectChangeMonitor<HorizontalAlignment>(
                    new ObjectChangeMonitor<HorizontalAlignment>.ModifiedDelegate(OnModifiedObject), GetInitialTextAlign());
            _valignText = new ObjectChangeMonitor<VerticalAlignment>(
                    new ObjectChangeMonitor<VerticalAlignment>.ModifiedDelegate(OnModifiedObject), VerticalAlignment.CENTER);
            _textFormatId = new GALVONIA.Utils.ObjectChangeMonitor<int?>(new GALVONIA.Utils.ObjectChangeMonitor<int?>.ModifiedDelegate(OnModifiedObject), null);
            _nrDigits = DefaultNrDigits;
            // The default text includes ID, so it must be built after the base constructor has
            // assigned the widget ID.
            _textMonitor = new GALVONIA.Utils.ObjectChangeMonitor<string>(
                    new ObjectChangeMonitor<string>.ModifiedDelegate(OnModifiedObject), "Text " + ID.ToString());
            _inactiveBackColor = new GALVONIA.Utils.ObjectChangeMonitor<Color>(
                    new ObjectChangeMonitor<Color>.ModifiedDelegate(OnModifiedObject), Color.White);
            _inactiveTextColor = new GALVONIA.Utils.ObjectChangeMonitor<Color>(
                new GALVONIA.Utils.ObjectChangeMonitor<Color>.ModifiedDelegate(OnModifiedObject), Color.Black);
            // A font size of zero matches the default TextSize of 12, because 12 minus
            // TextSizeFactor is 0.
            _fontSize = new ObjectChangeMonitor<sbyte>(OnModifiedObject, 0);

            //we need to set these accepted, otherwise appearance is original
            //textSize is later set in TextWidgetBase ctor - settings get cleared!
            _inactiveBackColor.AcceptChanges();
            // Both colours are accepted here so their defaults count as unchanged and are not sent
            // with the first command list; alignment, text and format are left pending.
            _inactiveTextColor.AcceptChanges();

        }

        /// <summary>
        /// specifies horizontal alignment of the widget's text contents.
        /// </summary>
        public HorizontalAlignment HorizontalAlign
        {
            get { return _halignText.Value; }
            set { _halignText.Value = value; }
        }

        internal abstract HorizontalAlignment GetInitialTextAlign();

        /// <summary>
        /// specifies vertical alignment of the widget's text contents.
        /// </summary>
        public VerticalAlignment VerticalAlign
        {
            get { return _valignText.Value; }
            set { _valignText.Value = value; }
        }

        /// <summary>
        /// The Text that is displayed.
        /// </summary>
        /// <remarks>
        /// The maximum text length of a Text on a widget is 160 sign.
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException">If the Text is longer than 160 sign.</exception>
        public string Text
        {
            get { return _textMonitor.Value; }
            set
            {
                // A null text passes this check; only non-null texts longer than 160 characters
                // are rejected.
                if (value != null && value.Length > 160)
                    throw new ArgumentOutOfRangeException("Text must be less than or equal 160");
                else
                    _textMonitor.Value = value;
            }
        }


        public int? Textformat_ID
        {
            get { return _textFormatId.Value; }
            set
            {
                // The range matches an unsigned 16-bit value; null clears the format and is
                // allowed.
                if (value != null &&
                    ((int)value < 0 || value > 65535))
                    throw new ArgumentOutOfRangeException("Textformat_ID must be between 0 and 65535");
                else _textFormatId.Value = value;
            }
        }


        /// <summary>
        /// All numbers will be transfered in a display with the specified number of digits.
        /// </summary>
        /// <remarks>If a numnber is greater as the number of digits and invalid display sequence is send.</remarks>
        /// <exception cref="ArgumentOutOfRangeException">If the number of digits is not between 0 and 25.</exception>
        public int Digits
        {
            get { return _nrDigits; }
            set
            {
                // Digits is a plain field rather than a monitor, so changing it never marks the
                // widget modified and produces no command here.
                if ((value < 0) ||
                    (value > 25))
                {
                    throw new ArgumentOutOfRangeException("Digits must be between 0 and 25");
                }

                int nrDigits;
                nrDigits = value;
                _nrDigits = nrDigits;
            }
        }

        /// <summary>
        /// This property reads and writes the field named for the inactive text colour, and its
        /// change goes out as the inactive fore colour command.
        /// </summary>
        public Color TextActiveForeColor
        {
            get
            {
                return _inactiveTextColor.Value;
            }
            set
            {
                _inactiveTextColor.Value = value;
            }
        }

        /// <summary>
        /// Like TextActiveForeColor, this maps onto the inactive back colour field and command.
        /// </summary>
        public Color TextActiveBackColor
        {
            get
            {
                return _inactiveBackColor.Value;
            }
            set
            {
                _inactiveBackColor.Value = value;
            }
        }

        public int TextSize
        {
            get
            {
                return _textSize;
            }
            set
            {
                // Setting the same value again is a no-op, so an invalid value equal to the
                // current one is never checked.
                if (_textSize != value)
                {
                    if (value <= 0)
                        throw new ArgumentException("Value must be greater then 0");
                    _textSize = value;
                    // The font size monitor is updated only through this setter, so a change of
                    // TextSize is what marks the font size as changed.
                    _fontSize.Value = TextSizeToFontSizeConverter();
                }
            }
        }

        /// <summary>
        /// Converts the text size from the internal format to the format that 
        /// is passed by the set and get accessors
        /// </summary>
        /// <returns>The text converted to the sign "protocol" format</returns>
        private sbyte TextSizeToFontSizeConverter()
        {
            // Example: a TextSize of 15 gives 3 and a TextSize of 10 gives -2; the cast to sbyte
            // wraps for differences outside -128 to 127.
            sbyte size = (sbyte)(_textSize - TextSizeFactor);
            return size;
        }


        public override string ToString()
        {
            return
            "Textwidget:" +
            "\n Halignment: " + HorizontalAlign.ToString() +
            "\n Valignment: " + VerticalAlign.ToString() +
            "\n Forecolour: " + TextActiveForeColor.ToString() +
            "\n Backcolour: " + TextActiveBackColor.ToString() +
            "\n Text: " + Text +
            "\n Textformat: " + Textformat_ID +
            "\n Digits: " + Digits.ToString();
        }

        /// <summary>
        /// Builds the commands for the base widget first and then one command per changed text
        /// property; with clear set, each sent property is accepted so it is not sent again.
        /// </summary>
        internal override ICommandList GetCommandsInternal(bool clear)
        {
            System.Diagnostics.Debug.Write(this.ToString());
            ICommandList cmdListOut = ProtocolFactory.CreateCommandList();

            // Base commands go first so they come ahead of the text settings in the output list.
            ICommandList baseCmdList = base.GetCommandsInternal(clear);
            if (baseCmdList != null)
                cmdListOut.Add(baseCmdList);

            if (_halignText.IsChanged)
            {

                cmdListOut.Add(ProtocolFactory.CreateCommand(CreateHAlignCommand(_halignText.Value)));

                if (clear)
                    _halignText.AcceptChanges();
            }
            if (_valignText.IsChanged)
            {
                cmdListOut.Add(ProtocolFactory.CreateCommand(CreateVAlignCommand(_valignText.Value)));

                if (clear)
                    _valignText.AcceptChanges();
            }
            if (_textMonitor.IsChanged)
            {
                cmdListOut.Add(ProtocolFactory.CreateCommand(CreateSetTextCommand(_textMonitor.Value)));
                if (clear)
                    _textMonitor.AcceptChanges();
            }
            if (_textFormatId.IsChanged)
            {
                cmdListOut.Add(ProtocolFactory.CreateCommand(CreateSetFormatIdCommand(_textFormatId.Value)));
                if (clear)
                    _textFormatId.AcceptChanges();
            }

            if (_inactiveBackColor.IsChanged)
            {
                {
                    cmdListOut.Add(ProtocolFactory.CreateCommand(CreateSetInactiveBackColorCommand(_inactiveBackColor.Value)));
                    if (clear)
                        _inactiveBackColor.AcceptChanges();
                }
            }
            if (_inactiveTextColor.IsChanged)
            {
                {
                    cmdListOut.Add(ProtocolFactory.CreateCommand(CreateSetInactiveForeColorCommand(_inactiveTextColor.Value)));

                    if (clear)
                        _inactiveTextColor.AcceptChanges();
                }
            }
            // _fontSizeChanged forces the font size to be sent even when the monitor is unchanged,
            // but this method never resets that flag.
            if (_fontSizeChanged || _fontSize.IsChanged)
            {
                cmdListOut.Add(ProtocolFactory.CreateCommand(CreateSetFontSizeCommand(_fontSize.Value)));
                if (clear)
                    _fontSize.AcceptChanges();
            }

            return cmdListOut;
        }
    }
}
