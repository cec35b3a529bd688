using System;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    internal interface IWidget
    {
        IWidgetContainer Parent { get; }
        void Destroy();
    }

    internal interface IWidgetContainer : IWidget
    {
        void AddChild(Widget widget);
        void RemoveChild(Widget widget);
    }

    /// <summary>
    /// Hands out the frontend ids (addresses) of the widgets of a device.
    /// </summary>
    internal interface IIDProvider
    {
        int AllocateID();
        /// <summary>
        /// False when the id is already in use.
        /// </summary>
        bool AllocateID(int id);
        /// <summary>
        /// The id is freed by the next ReleaseMarkedIDs.
        /// </summary>
        void MarkID(int id);
        void ReleaseMarkedIDs();
    }

    /// <summary>
    /// Creates a widget inside its parent: [CREATE_WIDGET][id lo][id hi][widget type][name].
    /// It goes in the parent's command block.
    /// </summary>
    internal class CreateWidgetCommand : CommandImpl, ICreateWidgetCommand
    {
        private readonly Widget _widget;

        internal CreateWidgetCommand(Widget widget)
        {
            _widget = widget;
            ID = widget.ID;
            Name = widget.Name;
            WidgetTypeAttribute type = WidgetTypeAttribute.GetAttribute(widget.GetType());
            if (type != null)
                Type = type.WidgetType;
            widget.CreateCmd = this;
        }

        public string Name { get; set; }
        public WidgetType Type { get; set; }
        public int ID { get; set; }

        public Widget Widget
        {
            get { return _widget; }
        }

        protected virtual byte Opcode
        {
            get { return (byte)HermesFrontendCommand.CREATE_WIDGET; }
        }

        protected virtual byte TypeCode
        {
            get { return (byte)Type; }
        }

        public override byte[] RawData
        {
            get
            {
                System.Collections.Generic.List<byte> data = new System.Collections.Generic.List<byte>();
                data.Add(Opcode);
                CommandBlock.AddShort((ushort)ID, data);
                data.Add(TypeCode);
                CommandBlock.AddText(data, Name);
                return data.ToArray();
            }
        }
    }

    /// <summary>
    /// Creates a form, sent to the frontend service itself (address 0):
    /// [CREATE_FORM][id lo][id hi][form type][name].
    /// </summary>
    internal class CreateFormCommand : CreateWidgetCommand
    {
        internal CreateFormCommand(Widget form)
            : base(form)
        {
        }

        protected override byte Opcode
        {
            get { return (byte)HermesFrontendCommand.CREATE_FORM; }
        }

        protected override byte TypeCode
        {
            get { return (byte)FormTypeAttribute.GetAttribute(Widget.GetType()).FormType; }
        }
    }

    /// <summary>
    /// A widget command that cannot be parsed.
    /// </summary>
    internal class ParseWidgetException : Exception
    {
        internal ParseWidgetException(Widget widget, string message)
            : base(message)
        {
        }

        internal ParseWidgetException(Widget widget, string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Commands of the frontend service. CREATE_FORM goes to address 0 (beside 0x02 string table
    /// path and 0x05 screenshot); the others go to the widget's address.
    /// </summary>
    internal enum HermesFrontendCommand : byte
    {
        CREATE_FORM = 0x01,
        CREATE_WIDGET = 0x10,
        SHOW = 0x11,
        ENABLE = 0x12,
        DESTROY = 0x14,
        SET_LOCATION = 0x15,
        SET_SIZE = 0x16,
        SET_STYLE = 0x17,
        BRING_TO_FRONT = 0x18,
        /// <summary>
        /// The device answers it with the same byte on the form's address once it has handled
        /// everything before it.
        /// </summary>
        DO_POSTBACK = 0x19,
        SET_TEXT = 0x20,
        SET_TEXT_BY_ID = 0x21,
        SET_ALIGNMENT = 0x22,
        SET_VERTICAL_ALIGNMENT = 0x23,
        SET_AUTOWRAP = 0x24,
        SET_ICON = 0x25,
        CLEAR_ICON = 0x26,
        SET_EVENT_TYPE = 0x27,
        RESET_CLICKED_EVENT = 0x28,
        /// <summary>
        /// Followed by the event's target byte and its command block (EventItem).
        /// </summary>
        ADD_CLICKED_EVENT_BLOCK = 0x2F,
        APPEND_TEXT = 0x29,
        CLEAR = 0x2A,
        SET_FOCUS = 0x2B,
        SET_MAXLENGTH = 0x2C,
        SET_MODE = 0x2D,
        SET_POSTBACK_BEHAVIOR = 0x2E,
        SET_VALUE = 0x30,
        CHECK = 0x33,
        CHECKBOX_SET_TRISTATE_MODE = 0x34,
        /// <summary>
        /// The drawing commands of a paint-and-touch widget, from PAINT_TOUCH_SET_COLOR to
        /// PAINT_TOUCH_CLEAR_TOUCH_AREA with nothing else between (PaintTouch.IsPaintTouchDrawCommand).
        /// </summary>
        PAINT_TOUCH_SET_COLOR = 0x40,
        PAINT_TOUCH_SET_LINE_WIDTH = 0x41,
        PAINT_TOUCH_SET_FONT_SIZE = 0x42,
        PAINT_TOUCH_DRAW_LINE = 0x43,
        PAINT_TOUCH_DRAW_CLOSED_PATH = 0x44,
        PAINT_TOUCH_FILL_CLOSED_PATH = 0x45,
        PAINT_TOUCH_DRAW_ARC = 0x46,
        PAINT_TOUCH_DRAW_CIRCLE = 0x47,
        PAINT_TOUCH_FILL_CIRCLE = 0x48,
        PAINT_TOUCH_DRAW_RECTANGLE = 0x49,
        PAINT_TOUCH_FILL_RECTANGLE = 0x4A,
        PAINT_TOUCH_DRAW_TEXT = 0x4B,
        PAINT_TOUCH_DRAW_TEXT_BY_ID = 0x4C,
        PAINT_TOUCH_DRAW_IMAGE = 0x4D,
        PAINT_TOUCH_CLEAR = 0x4E,
        PAINT_TOUCH_TOUCH_RECT = 0x4F,
        PAINT_TOUCH_CLEAR_TOUCH_AREA = 0x50
    }

    /// <summary>
    /// Events the device sends on a widget's address.
    /// </summary>
    internal enum HermesToHandheldCommand : byte
    {
        CMD_WIDGET_CLICKED = 0x01,
        CMD_WIDGET_GESTURE = 0x02,
        CMD_WIDGET_CHECKBOX_STATE_CHANGE = 0x03
    }

    /// <summary>
    /// Events a textbox sends on its address.
    /// </summary>
    internal enum HermesToHostCommand : byte
    {
        TEXT_CHANGED_EVENT = 0x04,
        /// <summary>
        /// A toggle button: [event][state], nonzero is checked.
        /// </summary>
        TOGGLEBUTTON_STATE_CHANGED_EVENT = 0x05
    }

    /// <summary>
    /// Events a paint-and-touch widget sends on its address: [event][count lo][count hi], and for
    /// a gesture [gesture type]. Same bytes as the widget events above.
    /// </summary>
    internal enum HermesFrontendEvent : byte
    {
        CLICKED = 0x01,
        GESTURE = 0x02
    }

    /// <summary>
    /// The events a paint-and-touch widget sends (SET_EVENT_TYPE).
    /// </summary>
    internal enum PaintTouchEventType : byte
    {
        NONE = 0,
        CLICKED = 1,
        GESTURE = 2,
        REFRESHED = 3,
        REFRESHED_AND_CLICKED = 4
    }

    /// <summary>
    /// Events a message box sends on its address.
    /// </summary>
    internal enum HermesDrvCommandCodes : byte
    {
        FRONTEND_FRONTEND_CLOSED = 0x06
    }

    /// <summary>
    /// Events a fax widget sends on its address.
    /// </summary>
    internal enum HermesBackendCommand : byte
    {
        FAX_DATA = 0x07
    }

    /// <summary>
    /// Events the device sends on a form's address.
    /// </summary>
    internal static class FormCommand
    {
        internal const byte POPUP_CANCELLED = 0x03;
    }

    internal enum WidgetType : byte
    {
        BUTTON = 1,
        LABEL = 2,
        PANEL = 3,
        PROGRESSBAR = 4,
        TEXTBOX = 5,
        CHECKBOX = 6,
        FAX = 7,
        TOGGLEBUTTON = 8,
        PAINT_AND_TOUCH = 9
    }

    internal enum HorizontalAlignment : byte
    {
        LEFT = 0,
        CENTER = 1,
        RIGHT = 2
    }

    internal enum VerticalAlignment : byte
    {
        CENTER = 1
    }

    internal enum AutowrapMode : byte
    {
        NONE = 0
    }

    internal enum ButtonEventType : byte
    {
        CLICK = 0,
        POSTBACK = 1,
        CLICK_POSTBACK = 2,
        GESTURES_POSTBACK = 3
    }

    internal enum GestureType : byte
    {
    }

    internal enum TextboxMode : byte
    {
        FREE_TEXT = 0
    }

    internal enum TextboxPostbackBehavior : byte
    {
        NONE = 0
    }

    internal enum CheckBoxState : byte
    {
        UNCHECKED = 0,
        INDETERMINATE = 2
    }

    internal enum CheckBoxMode : byte
    {
        NORMAL = 0
    }

    internal enum MessageBoxButtons : byte
    {
        ABORT = 0
    }

    internal enum MessageBoxCloseReason : ushort
    {
    }

    internal delegate void MessageBoxClosedCallback(MessageBoxCloseReason reason, object state);
}
