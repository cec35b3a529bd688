/*
 * Keeps a touch-sensitive drawing widget: each public drawing or touch-area call encodes one byte
 * command (id byte first, then fields) and passes it both to the inherited AddAddCommand and,
 * through AddDraw, into the local drawCommands list, so the two grow in step. ParseCommand reads
 * those same byte layouts back out of a buffer and replays them through the public methods, which
 * rebuilds both lists exactly as the original calls did. DrawCommands wraps the stored commands in
 * DrawCommand readers, and ChangeTextInDrawCommand swaps one stored text command in place at the
 * same index. DecodeReceivedCommandBlock turns incoming blocks into Click and Gesture events, and
 * GetCommandsInternal appends the clicked-event actions to the inherited command list.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Serialization;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.Utils;
using Image = GALVONIA.ZalmetroDRV.Hermes.Resources.Image;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /// <summary>
    /// Class to draw on HERMES.
    /// 
    /// After the command SET_EVENT_TYPE only the corresponding
    /// event is sent.
    /// 
    /// Hint: Paint&amp;Touch areas are always visible.
    /// (you always see the lower right arc in the screenshot of the control)
    /// </summary>
    [WidgetType(WidgetType.PAINT_AND_TOUCH)]
    class PaintTouch : Widget
    {
        /// <summary>
        /// Size returned by InitialSize, 100 x 100 pixels.
        /// </summary>
        internal const int DefaultWidth = 100;
        internal const int DefaultHeight = 100;

        // Monitor detecting switching event types
        ObjectChangeMonitor<PaintTouchEventType> _eventType = new ObjectChangeMonitor<PaintTouchEventType>();
        /// <summary>
        /// Type of active event type. It can be set to none, clicked, gesture, refreshed, or refreshed and clicked.
        /// After this command only the corresponding event types will be sent by HERMES.
        /// </summary>
        public PaintTouchEventType EventType
        {
            // Reads the value held by the change monitor; the getter queues nothing.
            get { return _eventType.Value; }
            set
            {
                // Store first, then queue a SET_EVENT_TYPE command. Every assignment queues one,
                // even when the value is unchanged, and this includes the assignment made while
                // parsing.
                _eventType.Value = value;
                AddSetCommand(CreateSetEventTypeCommand(value));
            }
        }

        /// <summary>
        /// Holds one ICommand per drawing or touch-area call, in call order, built by AddDraw.
        /// Indexes in this list are matched one to one against _addCommands in
        /// ChangeTextInDrawCommand, so both lists must keep the same length and order.
        /// </summary>
        List<ICommand> drawCommands = new List<ICommand>();

        // Event handlers
        public event EventHandler<PaintTouchClickEventArgs> Click;
        /// <summary>
        /// Raised from DecodeReceivedCommandBlock with the counter and the gesture type.
        /// </summary>
        public event EventHandler<PaintTouchGestureEventArgs> Gesture;


        /// <summary>
        /// Both constructors build the same EventActions from the reset and add-block command ids.
        /// Field initializers run before constructor bodies, so the null initializer on
        /// _clickedActions is always replaced here.
        /// </summary>
        public PaintTouch(IWidgetContainer parent)
            : base(parent)
        {
            _clickedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
        }

        /// <summary>
        /// Used when the widget already has an id and a name, for example when it is rebuilt from
        /// parsed data; it sets the clicked actions the same way.
        /// </summary>
        internal PaintTouch(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            _clickedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
        }


        /// <summary>
        /// Size used for a newly created widget, built from DefaultWidth and DefaultHeight.
        /// </summary>
        internal override Size InitialSize
        {
            get { return new Size(DefaultWidth, DefaultHeight); }
        }

        /// <summary>
        /// Converts raw command bytes into an ICommand through ProtocolFactory and appends it.
        /// Every public drawing method calls this directly after AddAddCommand, which keeps the two
        /// lists the same length.
        /// </summary>
        private void AddDraw(IList<byte> data)
        {
            ICommand cmd = ProtocolFactory.CreateCommand(data);
            drawCommands.Add(cmd);
        }

        /// <summary>
        /// Handles only blocks addressed to this widget. A different ID returns false and leaves
        /// the block unclaimed; a matching ID returns true whatever the event code is.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (ID != data.ID)
                return false;

            // Byte 0 of the command data is the event code. For both events, bytes 1 and 2 hold an
            // unsigned 16-bit counter.
            DataPackageView cmdData = data.CommandData;
            // Event codes other than CLICKED and GESTURE fall through with no action, but the
            // block still counts as handled.
            switch ((HermesFrontendEvent)cmdData[0])
            {
                case HermesFrontendEvent.CLICKED:
                    // With no subscriber the payload is not read at all, so a short payload raises
                    // no error in that case.
                    if (Click != null) {
                        // The counter starts at offset 1, right after the event code.
                        ushort cnt = CommandBlock.GetUShort(cmdData, 1);
                        Click(this, new PaintTouchClickEventArgs(cnt));
                    }
                    break;
                case HermesFrontendEvent.GESTURE:
                    if (Gesture != null)
                    {
                        ushort cnt = CommandBlock.GetUShort(cmdData, 1);
                        // The gesture type is the single byte after the two counter bytes, at
                        // offset 3.
                        GestureType gestureType = (GestureType)cmdData[3];
                        Gesture(this, new PaintTouchGestureEventArgs(cnt, gestureType));
                    }
                    break;
            }

            // True means the block belonged to this widget, not that an event was raised.
            return true;
        }

        /// <summary>
        /// Parse received command data from receive buffer data, start position startPos.
        /// Return false, if the parsing failed.
        /// The endPos is set to the position after the parsed command.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            // The base class gets the first attempt at the buffer. If it recognises the command,
            // its endPos stands and this method returns at once. Otherwise endPos is reset to
            // startPos and the command is read again here.
            bool parsingSuccessful = base.ParseCommand(data, startPos, out endPos, res);
            if (parsingSuccessful)
                return true;

            // Nothing hat been parsed yet
            endPos = startPos;

            // Every case reads its fields in the same order the matching Create...Command method
            // writes them, then calls the public method. That method encodes the command again and
            // queues it, so parsing a buffer rebuilds both command lists.
            try
            {
                // The first byte is the command id, and endPos moves past it.
                HermesFrontendCommand cmdId = (HermesFrontendCommand)data[endPos++];
                switch (cmdId)
                {
                    case HermesFrontendCommand.PAINT_TOUCH_SET_COLOR:
                        {
                            // GetColor reads the encoded colour and moves endPos past however many
                            // bytes it uses.
                            Color color = CommandBlock.GetColor(data, ref endPos);
                            SetColor(color);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_SET_LINE_WIDTH:
                        {
                            // The line width is a single byte, so it ranges from 0 to 255.
                            byte lineWidth = data[endPos++];
                            SetLineWidth(lineWidth);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_SET_FONT_SIZE:
                        {
                            // The font size is also a single byte.
                            byte fontSize = data[endPos++];
                            SetFontSize(fontSize);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_DRAW_LINE:
                        {
                            // Four signed 16-bit values in order: from x, from y, to x, to y.
                            short xFrom = CommandBlock.GetShort(data, ref endPos);
                            short yFrom = CommandBlock.GetShort(data, ref endPos);
                            short xTo = CommandBlock.GetShort(data, ref endPos);
                            short yTo = CommandBlock.GetShort(data, ref endPos);
                            DrawLine(xFrom, yFrom, xTo, yTo);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_DRAW_CLOSED_PATH:
                    case HermesFrontendCommand.PAINT_TOUCH_FILL_CLOSED_PATH:
                        {
                            // One count byte comes first, so a path has at most 255 points. A
                            // count of 3 is followed by six values in the order x0, y0, x1, y1,
                            // x2, y2.
                            byte pointCount = data[endPos++];
                            // Point is a struct, so its fields can be assigned directly on the
                            // array element. A count of 0 gives an empty array.
                            Point[] coords = new Point[pointCount];
                            for (int i = 0; i < pointCount; i++)
                            {
                                coords[i].X = CommandBlock.GetShort(data, ref endPos);
                                coords[i].Y = CommandBlock.GetShort(data, ref endPos);
                            }

                            // Both path commands share one layout, and only the id decides between
                            // draw and fill.
                            if (cmdId == HermesFrontendCommand.PAINT_TOUCH_DRAW_CLOSED_PATH)
                                DrawClosedPath(coords);
                            else
                                FillClosedPath(coords);

                            parsingSuccessful = true;
                        }
                        break;

                    // Centre x and y, an unsigned radius, then start and end angles, matching
                    // CreateDrawFillArcCommand.
                    case HermesFrontendCommand.PAINT_TOUCH_DRAW_ARC:
                        {
                            short xCenter = CommandBlock.GetShort(data, ref endPos);
                            short yCenter = CommandBlock.GetShort(data, ref endPos);
                            ushort radius = CommandBlock.GetUShort(data, ref endPos);
                            short startAngle = CommandBlock.GetShort(data, ref endPos);
                            short endAngle = CommandBlock.GetShort(data, ref endPos);
                            DrawArc(xCenter, yCenter, radius, startAngle, endAngle);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_DRAW_CIRCLE:
                    case HermesFrontendCommand.PAINT_TOUCH_FILL_CIRCLE:
                        {
                            short xCenter = CommandBlock.GetShort(data, ref endPos);
                            short yCenter = CommandBlock.GetShort(data, ref endPos);
                            ushort radius = CommandBlock.GetUShort(data, ref endPos);

                            // The circle commands share one layout: centre x and y, then an
                            // unsigned radius.
                            if (cmdId == HermesFrontendCommand.PAINT_TOUCH_DRAW_CIRCLE)
                                DrawCircle(xCenter, yCenter, radius);
                            else
                                FillCircle(xCenter, yCenter, radius);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_DRAW_RECTANGLE:
                    case HermesFrontendCommand.PAINT_TOUCH_FILL_RECTANGLE:
                        {
                            // Left and top are signed, while width and height are unsigned 16-bit
                            // values.
                            short xLeft = CommandBlock.GetShort(data, ref endPos);
                            short yTop = CommandBlock.GetShort(data, ref endPos);
                            ushort width = CommandBlock.GetUShort(data, ref endPos);
                            ushort height = CommandBlock.GetUShort(data, ref endPos);
                            if (cmdId == HermesFrontendCommand.PAINT_TOUCH_DRAW_RECTANGLE)
                                DrawRectangle(xLeft, yTop, width, height);
                            else
                                FillRectangle(xLeft, yTop, width, height);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT:
                        {
                            // GetText reports the position after the text through its out
                            // parameter. Both coordinates come after the text, which is the order
                            // CreateDrawTextCommand writes them.
                            string text = CommandBlock.GetText(data, endPos, out endPos);
                            short x = CommandBlock.GetShort(data, ref endPos);
                            short y = CommandBlock.GetShort(data, ref endPos);
                            DrawText(text, x, y);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT_BY_ID:
                        {
                            // An unsigned resource id, then the position. DrawTextById
                            // range-checks the id again before queuing.
                            ushort textId = CommandBlock.GetUShort(data, ref endPos);
                            short x = CommandBlock.GetShort(data, ref endPos);
                            short y = CommandBlock.GetShort(data, ref endPos);
                            DrawTextById(textId, x, y);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_DRAW_IMAGE:
                        {
                            ushort imageID = CommandBlock.GetUShort(data, ref endPos);
                            short x = CommandBlock.GetShort(data, ref endPos);
                            short y = CommandBlock.GetShort(data, ref endPos);
                            ushort width = CommandBlock.GetUShort(data, ref endPos);
                            ushort height = CommandBlock.GetUShort(data, ref endPos);
                            // The parsed id is wrapped in a new Image so that DrawImage can read
                            // it back through image.ID.
                            DrawImage(new Image(imageID), x, y, width, height);

                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.PAINT_TOUCH_CLEAR:
                        {
                            // Clear carries no payload bytes after its id.
                            Clear();
                            parsingSuccessful = true;
                        }
                        break;
                    case HermesFrontendCommand.PAINT_TOUCH_TOUCH_RECT:
                        {
                            // The touch rectangle uses the same four fields as a rectangle,
                            // followed by a 16-bit area id.
                            short xLeft = CommandBlock.GetShort(data, ref endPos);
                            short yTop = CommandBlock.GetShort(data, ref endPos);
                            ushort width = CommandBlock.GetUShort(data, ref endPos);
                            ushort height = CommandBlock.GetUShort(data, ref endPos);
                            ushort id = CommandBlock.GetUShort(data, ref endPos);
                            TouchRect(xLeft, yTop, width, height, id);

                            parsingSuccessful = true;
                        }
                        break;
                    // ClearTouchArea carries no payload after its id.
                    case HermesFrontendCommand.PAINT_TOUCH_CLEAR_TOUCH_AREA:
                        {
                            ClearTouchArea();
                            parsingSuccessful = true;
                        }
                        break;

                    case HermesFrontendCommand.SET_EVENT_TYPE:
                        {
                            // Goes through the property rather than the field, so a SET_EVENT_TYPE
                            // command is queued as well.
                            EventType = (PaintTouchEventType)data[endPos++];

                            parsingSuccessful = true;
                        }
                        break;

                    // An unknown id steps endPos back over the id byte, so it equals startPos
                    // again and the method returns false.
                    default:
                        {
                            // Command is not for this widget, restore position
                            endPos = endPos-1;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading, for example an index past the end of a truncated
                // buffer, is wrapped together with this widget.
                throw new ParseWidgetException(this, "The command cannot be parsed --> PaintTouch", ex);
            }

            return parsingSuccessful;
        }

        /// <summary>
        /// Takes the inherited command list, then appends the clicked-event action commands when
        /// GetCommands returns any. The clear flag is passed to both calls.
        /// </summary>
        internal override ICommandList GetCommandsInternal(bool clear)
        {
            var cmds = base.GetCommandsInternal(clear);

            // Get clicked action commands
            var actions = _clickedActions.GetCommands(clear);
            if (actions!=null)
                cmds.Add(actions);


            return cmds;
        }

        /// <summary>
        /// A pure numeric range test. Any command whose enum value lies between
        /// PAINT_TOUCH_SET_COLOR and PAINT_TOUCH_CLEAR_TOUCH_AREA inclusive counts as a draw
        /// command, so the enum order of those members matters.
        /// </summary>
        internal bool IsPaintTouchDrawCommand(HermesFrontendCommand cmdId){
            return cmdId >= HermesFrontendCommand.PAINT_TOUCH_SET_COLOR && cmdId <= HermesFrontendCommand.PAINT_TOUCH_CLEAR_TOUCH_AREA;
        }

        /// <summary>
        /// A read-only view of one stored draw command. It holds the command id and a private copy
        /// of the payload without the id byte, and gives typed getters for each layout. Every
        /// getter resets dataPos to 0, so getters can be called repeatedly and in any order. The
        /// bytes are read as whatever layout is asked for, so the caller must pick the getter that
        /// matches CommandId.
        /// </summary>
        internal class DrawCommand{
            private PaintTouch widget = null;
            private int index = -1;
            private int cmdId = 0;
            private byte[] cmd = null;
            private int dataPos = 0;

            /// <summary>
            /// Copies length bytes starting at startPos into a new array, so the view does not
            /// share storage with the source array. The index is kept for ChangeText.
            /// </summary>
            public DrawCommand(PaintTouch widget, int index, int cmdId, byte[]cmd, int startPos, int length)
            {
                this.widget = widget;
                this.index = index;
                this.cmdId = cmdId;
                this.cmd = new byte[length];
                for (int i = 0; i < length; i++)
                    this.cmd[i]=cmd[startPos + i];

                dataPos = 0;
            }

            /// <summary>
            /// Returns the stored id and also resets the read position.
            /// </summary>
            public int CommandId
            {
                get
                {
                    dataPos = 0;
                    return cmdId;
                }
            }
            /// <summary>
            /// Decodes the colour from the start of the payload.
            /// </summary>
            public Color GetColor()
            {
                dataPos = 0;
                return CommandBlock.GetColor(cmd, ref dataPos);
            }

            /// <summary>
            /// Line width and font size commands both carry one byte, which is read from offset 0.
            /// </summary>
            public byte GetLineWidth()
            {
                dataPos = 0;
                return cmd[dataPos++];
            }

            public byte GetFontSize(){
                dataPos = 0;
                return cmd[dataPos++];
            }

            /// <summary>
            /// Reads four signed values in the order CreateDrawLineCommand writes them.
            /// </summary>
            public void GetLine(out short xFrom, out short yFrom, out short xTo, out short yTo){
                dataPos = 0;
                xFrom = CommandBlock.GetShort(cmd, ref dataPos);
                yFrom = CommandBlock.GetShort(cmd, ref dataPos);
                xTo = CommandBlock.GetShort(cmd, ref dataPos);
                yTo = CommandBlock.GetShort(cmd, ref dataPos);
            }

            /// <summary>
            /// The first byte is the point count, followed by x and y pairs, so both arrays have
            /// exactly that many entries.
            /// </summary>
            public void GetPath(out short[] xCoords, out short[] yCoords){
                dataPos = 0;
                ushort pointCount = cmd[dataPos++];

                xCoords = new short[pointCount];
                yCoords = new short[pointCount];

                for (ushort i = 0; i < pointCount; ++i)
                {
                    xCoords[i] = CommandBlock.GetShort(cmd, ref dataPos);
                    yCoords[i] = CommandBlock.GetShort(cmd, ref dataPos);
                }
            }

            /// <summary>
            /// Same field order as the DRAW_ARC case in ParseCommand.
            /// </summary>
            public void GetArc(out short xCenter, out short yCenter, out ushort radius, out short startAngle, out short endAngle){
                dataPos = 0;

                xCenter = CommandBlock.GetShort(cmd, ref dataPos);
                yCenter = CommandBlock.GetShort(cmd, ref dataPos);
                radius = CommandBlock.GetUShort(cmd, ref dataPos);
                startAngle = CommandBlock.GetShort(cmd, ref dataPos);
                endAngle = CommandBlock.GetShort(cmd, ref dataPos);
            }

            /// <summary>
            /// Reads the centre and radius, shared by the draw-circle and fill-circle ids.
            /// </summary>
            public void GetCircle(out short xCenter, out short yCenter, out ushort radius){
                dataPos = 0;
                xCenter = CommandBlock.GetShort(cmd, ref dataPos);
                yCenter = CommandBlock.GetShort(cmd, ref dataPos);
                radius = CommandBlock.GetUShort(cmd, ref dataPos);
            }

            /// <summary>
            /// Reads left, top, width and height, shared by the draw-rectangle and fill-rectangle
            /// ids.
            /// </summary>
            public void GetRectangle(out short xLeft, out short yTop, out ushort width, out ushort height){
                dataPos = 0;
                xLeft = CommandBlock.GetShort(cmd, ref dataPos);
                yTop = CommandBlock.GetShort(cmd, ref dataPos);
                width = CommandBlock.GetUShort(cmd, ref dataPos);
                height = CommandBlock.GetUShort(cmd, ref dataPos);
            }

            /// <summary>
            /// The text is read first, and its end position becomes the start for x and y.
            /// </summary>
            public void GetText(out string text, out short x, out short y){
                dataPos = 0;
                text = CommandBlock.GetText(cmd, dataPos, out dataPos);
                x = CommandBlock.GetShort(cmd, ref dataPos);
                y = CommandBlock.GetShort(cmd, ref dataPos);
            }
            /// <summary>
            /// Replaces the text but keeps the position. It reads the current x and y, builds a new
            /// payload of text, x and y, and stores it in this view. It then asks the widget to
            /// swap the stored command at the same index. The local list named cmd shadows the
            /// field, which is why the assignment uses this.cmd.
            /// </summary>
            internal void ChangeText(string text)
            {
                string t;
                short x;
                short y;
                GetText(out t, out x, out y);
                List<byte> cmd = new List<byte>();
                CommandBlock.AddText(cmd, text);
                CommandBlock.AddInt16(x, cmd);
                CommandBlock.AddInt16(y, cmd);
                this.cmd = cmd.ToArray();
                widget.ChangeTextInDrawCommand(index, text, x, y);
            }
            /// <summary>
            /// Layout of DRAW_TEXT_BY_ID: resource id, x, y.
            /// </summary>
            public void GetTextId(out ushort id, out short x, out short y){
                dataPos = 0;
                id = CommandBlock.GetUShort(cmd, ref dataPos);
                x = CommandBlock.GetShort(cmd, ref dataPos);
                y = CommandBlock.GetShort(cmd, ref dataPos);
            }

            /// <summary>
            /// Layout of DRAW_IMAGE: image id, x, y, width, height.
            /// </summary>
            public void GetImage(out ushort id, out short x, out short y, out ushort width, out ushort height){
                dataPos = 0;
                id = CommandBlock.GetUShort(cmd, ref dataPos);
                x = CommandBlock.GetShort(cmd, ref dataPos);
                y = CommandBlock.GetShort(cmd, ref dataPos);
                width = CommandBlock.GetUShort(cmd, ref dataPos);
                height = CommandBlock.GetUShort(cmd, ref dataPos);
            }

            /// <summary>
            /// Layout of TOUCH_RECT: the rectangle fields, then the area id last.
            /// </summary>
            public void GetTouchRectangle(out short xLeft, out short yTop, out ushort width, out ushort height, out ushort id){
                dataPos = 0;
                xLeft = CommandBlock.GetShort(cmd, ref dataPos);
                yTop = CommandBlock.GetShort(cmd, ref dataPos);
                width = CommandBlock.GetUShort(cmd, ref dataPos);
                height = CommandBlock.GetUShort(cmd, ref dataPos);
                id = CommandBlock.GetUShort(cmd, ref dataPos);

            }
        }

        /// <summary>
        /// Builds a new list of views on each access, so changes to a returned list do not affect
        /// the widget. Entries whose first byte is not in the draw range are skipped. Each view's
        /// index is its position in the returned list, and its payload is RawData without the
        /// leading id byte.
        /// </summary>
        internal List<DrawCommand> DrawCommands
        {
            get
            {
                List<DrawCommand> cmds = new List<DrawCommand>();
                foreach (ICommand ic in drawCommands)
                {
                    HermesFrontendCommand id = (HermesFrontendCommand)ic.RawData[0];
                    if (IsPaintTouchDrawCommand(id))
                    {
                        cmds.Add(new DrawCommand(this, cmds.Count, (byte)id, ic.RawData, 1, ic.RawData.Length - 1));
                    }
                }
                return cmds;
            }
        }
        /// <summary>
        /// Drops every stored drawing instead of sending a clear command. The local list is emptied
        /// completely, while _addCommands loses only entries in the draw-command range.
        /// </summary>
        internal void ClearDrawCommands()
        {
            drawCommands.Clear();
            // Walks backwards so that RemoveAt never shifts an entry that has not been checked
            // yet.
            for (int i = _addCommands.Count - 1; i > -1; i--)
            {
                HermesFrontendCommand id = (HermesFrontendCommand)_addCommands[i].RawData[0];
                if (IsPaintTouchDrawCommand(id))
                    _addCommands.RemoveAt(i);
            }
        }
        /// <summary>
        /// Puts a new text command at position index in both lists without changing their length.
        /// DrawText first appends the new command to the end of each list. Example: _addCommands
        /// [A,B,C] with index 1 becomes [A,B,C,T], then [A,B,C] once T is taken off, then [A,C],
        /// and finally [A,T,C] after T is inserted. drawCommands goes from [a,b,c,t] to [a,t,c,t]
        /// to [a,t,c].
        /// </summary>
        internal void ChangeTextInDrawCommand(int index, string text, short x, short y)
        {
            DrawText(text, x, y);
            // The command DrawText just appended is always the last entry.
            ICommand cmd = _addCommands[_addCommands.Count - 1];
            _addCommands.RemoveAt(_addCommands.Count - 1);
            _addCommands.RemoveAt(index);
            _addCommands.Insert(index, cmd);
            // Overwrites the old entry with the new one, then removes the duplicate at the end.
            drawCommands[index] = drawCommands[drawCommands.Count - 1];
            drawCommands.RemoveAt(drawCommands.Count - 1);
        }

        #region CommandCreation

        /// <summary>
        /// A two-byte command: the SET_EVENT_TYPE id followed by the event type value.
        /// </summary>
        internal static IList<byte> CreateSetEventTypeCommand(PaintTouchEventType eventType)
        {
            return new List<byte> { (byte)HermesFrontendCommand.SET_EVENT_TYPE, (byte)eventType };
        }

        #endregion
       
        /// <summary>
        /// Set the drawing color.
        /// </summary>
        public void SetColor(Color color)
        {
            // The creator is called twice so that each list receives its own freshly built byte
            // list. The same pattern applies to every drawing method below.
            AddAddCommand(CreateSetColorCommand(color));
            AddDraw(CreateSetColorCommand(color));
        }

        /// <summary>
        /// Set the drawing line width in pixel.
        /// </summary>
        public void SetLineWidth(byte lineWidth)
        {
            AddAddCommand(CreateSetLineWidthCommand(lineWidth));
            AddDraw(CreateSetLineWidthCommand(lineWidth));
        }

        /// <summary>
        /// Set the font size of the text to be drawn.
        /// </summary>
        public void SetFontSize(byte fontSize)
        {
            AddAddCommand(CreateSetFontSizeCommand(fontSize));
            AddDraw(CreateSetFontSizeCommand(fontSize));
        }

        /// <summary>
        /// Draw a line from point1 to point2.
        /// </summary>
        public void DrawLine(int xFrom, int yFrom, int xTo, int yTo)
        {
            // The int arguments are cast to short. In the default unchecked context, out-of-range
            // values wrap; for example, 40000 becomes -25536.
            AddAddCommand(CreateDrawLineCommand((short)xFrom, (short)yFrom, (short)xTo, (short)yTo));
            AddDraw(CreateDrawLineCommand((short)xFrom, (short)yFrom, (short)xTo, (short)yTo));
        }

        /// <summary>
        /// Draw a closed path.
        /// </summary>
        /// <param name="coords">List of points of the path. 
        /// At most 255 points may be used and there must be as many x- 
        /// as y-coordinate.</param>
        public void DrawClosedPath(Point[] coords)
        {
            // More than 255 points makes the creator throw while the first argument is being
            // evaluated, so nothing reaches either list.
            AddAddCommand(CreateDrawFillClosedPathCommand(coords, false));
            AddDraw(CreateDrawFillClosedPathCommand(coords, false));
        }

        /// <summary>
        /// Fill a closed path.
        /// </summary>
        /// <param name="coords">List of points of the path. At most 255 points may be used.</param>
        public void FillClosedPath(Point[] coords)
        {
            AddAddCommand(CreateDrawFillClosedPathCommand(coords, true));
            AddDraw(CreateDrawFillClosedPathCommand(coords, true));
        }

        /// <summary>
        /// Draw an arc around the center.
        /// </summary>
        /// <param name="xCenter">x-coordinate of center.</param>
        /// <param name="yCenter">y-coordinate of center.</param>
        /// <param name="radius">Radius of circle.</param>
        /// <param name="startAngle">Start angle = 0 degree means a line from the center to the right.</param>
        /// <param name="endAngle">End angle.</param>
        public void DrawArc(int xCenter, int yCenter, int radius, int startAngle, int endAngle)
        {
            // Passes fill as false, and the negative flag as false.
            AddAddCommand(CreateDrawFillArcCommand((short)xCenter, (short)yCenter,
                                                   (ushort)radius, (short)startAngle, (short)endAngle, false,false));
            AddDraw(CreateDrawFillArcCommand((short)xCenter, (short)yCenter,
                                                   (ushort)radius, (short)startAngle, (short)endAngle, false, false));
        }

        /// <summary>
        /// Fill an arc around the center.
        /// </summary>
        /// <param name="xCenter">x-coordinate of center.</param>
        /// <param name="yCenter">y-coordinate of center.</param>
        /// <param name="radius">Radius of circle.</param>
        /// <param name="startAngle">Start angle = 0 degree means a line from the center to the right.</param>
        /// <param name="endAngle">End angle.</param>
        public void FillArc(int xCenter, int yCenter, int radius, int startAngle, int endAngle)
        {
            AddAddCommand(CreateDrawFillArcCommand((short)xCenter, (short)yCenter,
                                                   (ushort)radius, (short)startAngle, (short)endAngle, true, false));
            AddDraw(CreateDrawFillArcCommand((short)xCenter, (short)yCenter,
                                                   (ushort)radius, (short)startAngle, (short)endAngle, true, false));
        }

        /// <summary>
        /// Draw a circle.
        /// </summary>
        public void DrawCircle(int xCenter, int yCenter, int radius)
        {
            // Negative radii wrap when cast to ushort; for example, -1 becomes 65535.
            AddAddCommand(CreateDrawFillCircleCommand((short)xCenter, (short)yCenter, (ushort)radius, false));
            AddDraw(CreateDrawFillCircleCommand((short)xCenter, (short)yCenter, (ushort)radius, false));
        }

        /// <summary>
        /// Fill a circle.
        /// </summary>
        public void FillCircle(int xCenter, int yCenter, int radius)
        {
            AddAddCommand(CreateDrawFillCircleCommand((short)xCenter, (short)yCenter, (ushort)radius, true));
            AddDraw(CreateDrawFillCircleCommand((short)xCenter, (short)yCenter, (ushort)radius, true));
        }

        /// <summary>
        /// Draw a rectangle.
        /// </summary>
        public void DrawRectangle(int xLeft, int yTop, int width, int height)
        {
            // Same casts as the other shapes: left and top become short, width and height become
            // ushort.
            AddAddCommand(CreateDrawFillRectangleCommand((short)xLeft, (short)yTop, (ushort)width, (ushort)height, false));
            AddDraw(CreateDrawFillRectangleCommand((short)xLeft, (short)yTop, (ushort)width, (ushort)height, false));
        }

        /// <summary>
        /// Fill a rectangle.
        /// </summary>
        public void FillRectangle(int xLeft, int yTop, int width, int height)
        {
            AddAddCommand(CreateDrawFillRectangleCommand((short)xLeft, (short)yTop, (ushort)width, (ushort)height, true));
            AddDraw(CreateDrawFillRectangleCommand((short)xLeft, (short)yTop, (ushort)width, (ushort)height, true));
        }

        /// <summary>
        /// Draw a text at position.
        /// </summary>
        /// <param name="text">Text to be drawn.</param>
        /// <param name="x">x-position in pixel where the top left corner of the first text char will be drawn.</param>
        /// <param name="y">y-position in pixel where the top left corner of the first text char will be drawn.</param>
        public void DrawText(string text, int x, int y)
        {
            // The text encoding is left to CommandBlock.AddText, and the coordinates follow the
            // text.
            AddAddCommand(CreateDrawTextCommand(text, (short)x, (short)y));
            AddDraw(CreateDrawTextCommand(text, (short)x, (short)y));
        }

        /// <summary>
        /// Draw a text using a textId.
        /// </summary>
        /// <param name="idText">Id of text resource.
        /// Must be in interval 0 ... 65536</param>
        /// <param name="x">x-position of upper left corner of the drawn text.</param>
        /// <param name="y">y-position of upper left corner of the drawn text.</param>
        public void DrawTextById(int idText, int x, int y)
        {
            // The id is checked before anything is queued, and an id outside the checked range
            // throws instead.
            if (0 <= idText && idText <= 65536)
            {
                AddAddCommand(CreateDrawTextByIdCommand((ushort)idText, (short)x, (short)y));
                AddDraw(CreateDrawTextByIdCommand((ushort)idText, (short)x, (short)y));
            }
            else
            {
                throw new ArgumentOutOfRangeException("TextIt must be between 0 and 65536");
            }
        }

        /// <summary>
        /// Draw an image.
        /// </summary>
        /// <param name="x">x-position of upper left corner of the image.</param>
        /// <param name="y">y-position of upper left corner of the image.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        public void DrawImage(Image image, int x, int y, int width, int height)
        {
            // The image id is cast to ushort. A null image throws on image.ID before either list
            // is changed.
            AddAddCommand(CreateDrawImageCommand((ushort)image.ID, (short)x, (short)y, (ushort)width, (ushort)height));
            AddDraw(CreateDrawImageCommand((ushort)image.ID, (short)x, (short)y, (ushort)width, (ushort)height));
        }

        /// <summary>
        /// Clears all drawings.
        /// </summary>
        public void Clear()
        {
            // Clear is queued and stored like any other drawing, so it stays in drawCommands. This
            // differs from ClearDrawCommands, which removes stored commands.
            AddAddCommand(CreateClearCommand());
            AddDraw(CreateClearCommand());
        }

        /// <summary>
        /// Define a rectangle area that will generate events when it is touched.
        /// When the area is pressed, an event will be sent with an event identifier
        /// which is also defined by this command. The sent information also include
        /// coordinates of the location touched.
        /// </summary>
        public void TouchRect(int xLeft, int yTop, int width, int height, int id)
        {
            // All five values are cast to 16 bits, with the id written last.
            AddAddCommand(CreateTouchRectCommand((short)xLeft, (short)yTop, (ushort)width, (ushort)height, (ushort)id));
            AddDraw(CreateTouchRectCommand((short)xLeft, (short)yTop, (ushort)width, (ushort)height, (ushort)id));
        }

        /// <summary>
        /// Clears all touch areas
        /// </summary>
        public void ClearTouchArea()
        {
            // Queued and stored like the drawing commands. Its id is the upper bound of the
            // draw-command range.
            AddAddCommand(CreateClearTouchAreaCommand());
            AddDraw(CreateClearTouchAreaCommand());
        }

        #region CommandCreation

        /// <summary>
        /// The id byte comes first, followed by the colour bytes from CommandBlock.AddColor.
        /// </summary>
        internal static IList<byte> CreateSetColorCommand(Color color)
        {
            // SET_COLOR -cmdId, color
            List<byte> cmd = new List<byte>();
            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_SET_COLOR);
            CommandBlock.AddColor(color, cmd);
            return cmd;
        }

        internal static IList<byte> CreateSetLineWidthCommand(byte lineWidth)
        {
            // Two bytes: the id, then the width value.
            return new List<byte>{(byte)HermesFrontendCommand.PAINT_TOUCH_SET_LINE_WIDTH,
                                  lineWidth};
        }

        internal static IList<byte> CreateSetFontSizeCommand(byte fontSize)
        {
            // Two bytes: the id, then the font size.
            return new List<byte> { (byte)HermesFrontendCommand.PAINT_TOUCH_SET_FONT_SIZE,
                                  fontSize };
        }

        internal static IList<byte> CreateDrawLineCommand(short xFrom, short yFrom, short xTo, short yTo){
            // DRAW_LINE -cmdId, xFrom, yFrom, xTo, yTo
            List<byte> cmd = new List<byte>();
            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_LINE);
            // Casting to ushort keeps the 16-bit pattern, so -1 is written as 65535 and reads back
            // as -1 through GetShort.
            CommandBlock.AddShort((ushort)xFrom, cmd);
            CommandBlock.AddShort((ushort)yFrom, cmd);
            CommandBlock.AddShort((ushort)xTo, cmd);
            CommandBlock.AddShort((ushort)yTo, cmd);
            return cmd;
        }

        internal static IList<byte> CreateDrawFillClosedPathCommand(Point[] coords, bool fill)
        {
            // DRAW_CLOSED_PATH: -cmdId, #Points, x_0, y_0, .....

            // Check length of coordinate arrays
            if (coords.Length > byte.MaxValue)
            {
                // The message refers to x and y coordinate counts, but a Point array always
                // carries both, so only the length is checked.
                throw new ArgumentException("DrawClosedPath can have less than " +
                    byte.MaxValue + " points and must have as many y-coordinates as x-coordinates!");
            }

            List<byte> cmd = new List<byte>();
            // Fill and draw differ only in this id byte, and the payload is identical.
            if (fill)
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_FILL_CLOSED_PATH);
            else
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_CLOSED_PATH);

            // The cast cannot lose data because of the length check above. An empty array writes a
            // count of 0 and no coordinates.
            cmd.Add((byte)coords.Length);

            // Add coordinates
            for (int i = 0; i < coords.Length; i++)
            {
                CommandBlock.AddShort((ushort)coords[i].X, cmd);
                CommandBlock.AddShort((ushort)coords[i].Y, cmd);
            }

            return cmd;
        }

        internal static IList<byte> CreateDrawFillArcCommand(short xCenter, short yCenter, ushort radius,
                                                             short startAngle, short endAngle, bool fill, bool negative)
        {
            // DRAW_ARC - cmdId, xCenter, yCenter, radius, startAngle, endAngle
            List<byte> cmd = new List<byte>();
            // Centre, radius and both angles are written in this order, the same order the parse
            // and view code read them.
            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_ARC);

            CommandBlock.AddShort((ushort)xCenter, cmd);
            CommandBlock.AddShort((ushort)yCenter, cmd);
            CommandBlock.AddShort(radius, cmd);
            CommandBlock.AddShort((ushort)startAngle, cmd);
            CommandBlock.AddShort((ushort)endAngle, cmd);

            return cmd;
        }
        
        internal static IList<byte> CreateDrawFillCircleCommand(short xCenter, short yCenter, ushort radius, bool fill)
        {
            // DRAW_CIRCLE - cmdId, xCenter, yCenter, radius
            List<byte> cmd = new List<byte>();
            // The fill flag only chooses the id byte, and the payload is the same.
            if (fill)
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_FILL_CIRCLE);
            else
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_CIRCLE);

            CommandBlock.AddShort((ushort)xCenter, cmd);
            CommandBlock.AddShort((ushort)yCenter, cmd);
            CommandBlock.AddShort(radius, cmd);

            return cmd;
        }

        internal static IList<byte> CreateDrawFillRectangleCommand(short xLeft, short yTop, ushort width, ushort height, bool fill)
        {
            List<byte> cmd = new List<byte>();
            // Same pattern: the id depends on the fill flag, followed by left, top, width and
            // height.
            if (fill)
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_FILL_RECTANGLE);
            else
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_RECTANGLE);

            CommandBlock.AddShort((ushort)xLeft, cmd);
            CommandBlock.AddShort((ushort)yTop, cmd);
            CommandBlock.AddShort(width, cmd);
            CommandBlock.AddShort(height, cmd);

            return cmd;
        }

        internal static IList<byte> CreateDrawTextCommand(string text, short x, short y)
        {
            // DRAW_TEXT - cmdId, text, x, y
            List<byte> cmd = new List<byte>();
            // The text comes before the coordinates, which the GetText readers depend on.
            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT);

            CommandBlock.AddText(cmd, text);
            CommandBlock.AddShort((ushort)x, cmd);
            CommandBlock.AddShort((ushort)y, cmd);

            return cmd;
        }

        internal static IList<byte> CreateDrawTextByIdCommand(ushort idText, short x, short y)
        {
            // DRAW_TEXT_BY_ID - cmdId, idText, x, y
            List<byte> cmd = new List<byte>();
            // The resource id is written as an unsigned 16-bit value before the position.
            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT_BY_ID);

            CommandBlock.AddShort(idText, cmd);
            CommandBlock.AddShort((ushort)x, cmd);
            CommandBlock.AddShort((ushort)y, cmd);
            return cmd;
        }

        internal static IList<byte> CreateDrawImageCommand(ushort idImage, short x, short y, ushort width, ushort height)
        {
            // DRAW_IMAGE - cmdId, idImage, x, y, width, height
            List<byte> cmd = new List<byte>();
            // Five 16-bit fields follow the id.
            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_IMAGE);

            CommandBlock.AddShort(idImage, cmd);
            CommandBlock.AddShort((ushort)x, cmd);
            CommandBlock.AddShort((ushort)y, cmd);
            CommandBlock.AddShort(width, cmd);
            CommandBlock.AddShort(height, cmd);

            return cmd;
        }

        internal static IList<byte> CreateClearCommand()
        {
            // A single byte with no payload.
            return new List<byte>{(byte)HermesFrontendCommand.PAINT_TOUCH_CLEAR};
        }

        internal static IList<byte> CreateTouchRectCommand(short x, short y, ushort width, ushort height, ushort id)
        {
            // TOUCH_RECT - cmdId, x, y, width, height, id
            List<byte> cmd = new List<byte>();
            // The area id goes last, after the rectangle.
            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_TOUCH_RECT);
            CommandBlock.AddShort((ushort)x, cmd);
            CommandBlock.AddShort((ushort)y, cmd);
            CommandBlock.AddShort(width, cmd);
            CommandBlock.AddShort(height, cmd);
            CommandBlock.AddShort(id, cmd);

            return cmd;
        }

        internal static IList<byte> CreateClearTouchAreaCommand()
        {
            // A single byte with no payload.
            return new List<byte> { (byte)HermesFrontendCommand.PAINT_TOUCH_CLEAR_TOUCH_AREA };
        }
        #endregion


        /// <summary>
        /// A fixed command made of the single byte _clickedCmd. Sensitive always returns false and
        /// ignores assignment, and RawData cannot be replaced because its setter throws
        /// NotSupportedException. RawDataLength is always 1.
        /// </summary>
        internal class TouchRectClickedCommand : GALVONIA.ZalmetroDRV.Utils.ICommand, GALVONIA.ZalmetroDRV.Serialization.ISerialization
        {
            // Clicked command send from frontend to HERMES
            const byte _clickedCmd = 1;
            /// <summary>
            /// The one-byte payload, returned directly by RawData.
            /// </summary>
            byte[] _rawData = new byte[] { _clickedCmd };

            #region ICommand Members

            public bool Sensitive
            {
                get
                {
                    return false;
                }
                set { }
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
        /// Replaced in both constructors, so it is never null after construction.
        /// GetCommandsInternal still checks the result of GetCommands for null.
        /// </summary>
        EventActions _clickedActions = null;
        /// <summary>
        /// Gives access to the same EventActions instance that GetCommandsInternal reads from.
        /// </summary>
        internal EventActions OnClickedActions
        {
            get
            {
                return _clickedActions;
            }
        }

    } // class PaintTouch    
} // namespace GALVONIA.ZalmetroDRV.Hermes.Forms
