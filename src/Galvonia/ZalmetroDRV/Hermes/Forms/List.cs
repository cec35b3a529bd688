/*
 * Implements a list widget that sits between a record model and a byte-level command protocol.
 * Changes to its settings and groups go through change monitors and group events, and
 * GetCommandsInternal turns them into protocol commands: scrollbar mode, reset target and title
 * widget first, then the root group's commit, then any pending ensure-visible or set-top-record
 * request. ParseCommand applies list settings read from a byte stream with resources.
 * DecodeReceivedCommandBlock splits an incoming block into packets by their first byte; the
 * parsers find records either through the _groups table or through a linked record set, then raise
 * the list's events. Group ids come from a nested GroupManager; id 0 is always the root group.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Imaging;

using GALVONIA.Utils;
using GALVONIA.ZalmetroDRV.Hermes.Data;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;
using DataPackageView = GALVONIA.ZalmetroDRV.Hermes.Commands.DataPackageView;
using ICommandBlock = GALVONIA.ZalmetroDRV.Hermes.Commands.ICommandBlock;


namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    [WidgetType(WidgetType.LIST)]
    internal class List : Widget
    {
        #region Fields / Properties / Events

        /// <summary>
        /// Width and height returned by InitialSize, so a new list starts at 100 by 100.
        /// </summary>
        internal const int DefaultWidth = 100;
        internal const int DefaultHeight = 100;
        /// <summary>
        /// Maps each group id to its group. Initialize adds the root under key 0, GroupAssigned and
        /// GroupReleased keep the other entries current, and the incoming-event parsers and
        /// GroupManager look ids up here.
        /// </summary>
        private Dictionary<ushort, ListGroup> _groups = new Dictionary<ushort, ListGroup>();
        /// <summary>
        /// Snapshot of the record the root group last asked to make visible. GetCommandsInternal
        /// hands it to the commit and sets it back to null afterwards, so each request is sent at
        /// most once.
        /// </summary>
        private ListGroup.ItemSnapshotEntry _ensureVisibleRecord = null;
        /// <summary>
        /// Snapshot of the record the root group last asked to show at the top. It follows the same
        /// lifecycle as _ensureVisibleRecord.
        /// </summary>
        private ListGroup.ItemSnapshotEntry _newTopRecord = null;
        /// <summary>
        /// Backing delegates for the public events. The explicit add/remove accessors below let the
        /// parsers null-check these fields and invoke them directly.
        /// </summary>
        private EventHandler<ListCellButtonClickEventArgs> _cellButtonClick;
        private EventHandler<ListCellRegionClickEventArgs> _cellRegionClick;
        private EventHandler<ListCellGestureEventArgs> _cellGesture;
        private EventHandler<ListCellRegionGestureEventArgs> _cellRegionGesture;
        private EventHandler<EventFromInvalidListItemEventArgs> _eventFromInvalidListItem;
        private EventHandler<ListReceivedOfflineDataEventArgs> _listReceivedOfflineData;
        private EventHandler<LinkFollowedEventArgs> _linkFollowed;
        private EventHandler _linkReset;

        /// <summary>
        /// Root of the group tree. It is stored in _groups under id 0, and commands built for group
        /// 0 use the opcodes without the _SG suffix.
        /// </summary>
        private ListGroup _rootGroup;
        /// <summary>
        /// Wraps the action button collection so that changes are reported to OnModifiedObject.
        /// </summary>
        private ObjectChangeMonitor<ListActionButtonCollection> _actionButtons = null;
        private ObjectChangeMonitor<ScrollbarMode> _scrollbarMode;
        private ObjectChangeMonitor<RecordSetViewData> _resetTarget;
        private ObjectChangeMonitor<TextWidgetBase> _titleWidget;
        /// <summary>
        /// When this is non-null, incoming events look records up in this set by record id and
        /// ignore the group id. ParseLinkReset and ParseListLinkFollowed replace it.
        /// </summary>
        private RecordSet _linkedRecordSet = null;
        /// <summary>
        /// Buffer that collects LIST_DATA fragments from the FIRST package through the LAST one. It
        /// is null whenever no transfer is in progress.
        /// </summary>
        private List<byte> _listData = null;

        public event EventHandler<ListCellButtonClickEventArgs> CellButtonClick
        {
            add { this._cellButtonClick += value; }
            remove { this._cellButtonClick -= value; }
        }
        public event EventHandler<ListCellRegionClickEventArgs> CellRegionClick
        {
            add { this._cellRegionClick += value; }
            remove { this._cellRegionClick -= value; }
        }
        public event EventHandler<ListCellGestureEventArgs> CellGesture
        {
            add { this._cellGesture += value; }
            remove { this._cellGesture -= value; }
        }
        public event EventHandler<ListCellRegionGestureEventArgs> CellRegionGesture
        {
            add { this._cellRegionGesture += value; }
            remove { this._cellRegionGesture -= value; }
        }
        public event EventHandler<EventFromInvalidListItemEventArgs> EventFromInvalidListItem
        {
            add { this._eventFromInvalidListItem += value; }
            remove { this._eventFromInvalidListItem -= value; }
        }
        public event EventHandler<ListReceivedOfflineDataEventArgs> ListReceivedOfflineData
        {
            add { this._listReceivedOfflineData += value; }
            remove { this._listReceivedOfflineData -= value; }
        }
        public event EventHandler<LinkFollowedEventArgs> LinkFollowed
        {
            add { this._linkFollowed += value; }
            remove { this._linkFollowed -= value; }
        }
        public event EventHandler LinkReset
        {
            add { this._linkReset += value; }
            remove { this._linkReset -= value; }
        }

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Both constructors run Initialize, so the root group, monitors and group manager exist
        /// before any other member is used.
        /// </summary>
        public List(IWidgetContainer parent) : base(parent)
        {
            Initialize();
        }

        internal List(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            Initialize();
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Clears the back-reference on each action button before the collection is emptied. Doing
        /// it the other way round would leave nothing to iterate, and the buttons would keep
        /// pointing at a destroyed list.
        /// </summary>
        public override void Destroy()
        {
            ListActionButtonCollection ba = ButtonActions;

            for(int i = 0; i < ba.Count; i++)
                ba[i].Widget.ListWhereListActionButton = null;

            ButtonActions.ClearCommands();

            base.Destroy();
        }

        /// <summary>
        /// Called when a button is destroyed. If the button is a registered action button, it is
        /// taken out of ButtonActions and the queued ADD_LIST_ACTION_BUTTON command for it is
        /// removed from the form.
        /// </summary>
        internal void HandleButtonDestroyed(Button btn)
        {
            if(ButtonActions.IsButtonUsedAsActionButton(btn))
            {
                ButtonActions.RemoveButton(btn);

                // The match pattern holds the opcode followed by the button id, low byte first.
                // For ID 0x0102 this gives {opcode, 0x02, 0x01}. The action byte is not part of
                // the pattern.
                byte[] n = new byte[2];

                n[0] = (byte)(btn.ID & 0xFF);
                n[1] = (byte)((btn.ID & 0xFF00) >> 8);
                ParentForm.RemoveCmdMatchingRawDataFromFixedCmdBlocksBeforeLastAdd(ID,
                    new byte[] {(byte)HermesFrontendCommand.ADD_LIST_ACTION_BUTTON, n[0], n[1]});
            }
        }

        #endregion

        #region ListData helper functions

        internal override System.Drawing.Size InitialSize { get { return new System.Drawing.Size(DefaultWidth, DefaultHeight); } }

        /// <summary>
        /// Creates the group manager before the root group so that GroupManager can later query
        /// _groups. The root is registered under 0 before its events are wired up.
        /// </summary>
        private void Initialize()
        {
            _groupIdManager = new GroupManager(this);

            // The scrollbar mode starts as AUTO and the reset target starts as null. Both report
            // changes to OnModifiedObject, which sets up the change flags read in
            // GetCommandsInternal.
            _scrollbarMode = new ObjectChangeMonitor<ScrollbarMode>(OnModifiedObject, Forms.ScrollbarMode.AUTO);
            _resetTarget = new ObjectChangeMonitor<RecordSetViewData>(OnModifiedObject, null);

            _rootGroup = new ListGroup(0);
            _groups.Add(0, _rootGroup);
            // Only the root group's ensure-visible, records-changed and set-top events are handled
            // here. The two requests are stored as snapshots until the next GetCommandsInternal.
            _rootGroup.EnsureVisibleInternal += new EventHandler<ListGroup.EnsureVisibleInternalEventArgs>(_rootGroup_EnsureVisibleInternal);
            _rootGroup.RecordsChanged += new EventHandler(_rootGroup_RecordsChanged);
            _rootGroup.SetTopInternal += new EventHandler<ListGroup.EnsureVisibleInternalEventArgs>(_rootGroup_SetTopInternal);

            _actionButtons = new ObjectChangeMonitor<ListActionButtonCollection>(OnModifiedObject, new ListActionButtonCollection(this));

            _titleWidget = new ObjectChangeMonitor<TextWidgetBase>(OnModifiedObject, null);
        }

        /// <summary>
        /// Each new request replaces the previous snapshot, so only the latest set-top request in
        /// one commit cycle is sent.
        /// </summary>
        void _rootGroup_SetTopInternal(object sender, GALVONIA.ZalmetroDRV.Hermes.Data.ListGroup.EnsureVisibleInternalEventArgs e)
        {
            _newTopRecord = new ListGroup.ItemSnapshotEntry(e.Record);
        }

        /// <summary>
        /// Reports a record change in the root group as a modification of this widget, with the
        /// group as the changed object.
        /// </summary>
        void _rootGroup_RecordsChanged(object sender, EventArgs e)
        {
            OnModifiedObject((ListGroup)sender, null, null);
        }

        /// <summary>
        /// Each new request replaces the previous snapshot; only the latest one is committed.
        /// </summary>
        void _rootGroup_EnsureVisibleInternal(object sender, ListGroup.EnsureVisibleInternalEventArgs e)
        {
            _ensureVisibleRecord = new ListGroup.ItemSnapshotEntry(e.Record);
        }

        public ListGroup Group 
        {
            get { return _rootGroup; }
        }

        /// <summary>
        /// Expand and Collapse pass HANDLE_CHILDREN to the root group. The resulting COLLAPSE or
        /// EXPAND commands are produced when the group commits.
        /// </summary>
        public void Collapse()
        {
            _rootGroup.ExpandCollapse(false, ExpandCollapseMode.HANDLE_CHILDREN);
        }

        public void Expand() 
        {
            _rootGroup.ExpandCollapse(true, ExpandCollapseMode.HANDLE_CHILDREN);
        }

        /// <summary>
        /// Setting a value marks the monitor as changed, so GetCommandsInternal emits
        /// ENABLE_SCROLLBAR until the change is accepted.
        /// </summary>
        public ScrollbarMode ScrollbarMode
        {
            get { return _scrollbarMode.Value; }
            set { _scrollbarMode.Value = value; }
        }

        /// <summary>
        /// The setter goes through the monitor, so a new target produces
        /// SET_RECORD_SET_RESET_TARGET at the next commit. ParseLinkReset later reads the target's
        /// record set.
        /// </summary>
        public RecordSetViewData ResetTarget
        {
            get { return (RecordSetViewData)_resetTarget; }
            set { _resetTarget.Value = value; }
        }

        /// <summary>
        /// The widget to use for the list's title. Can be a Button or a Label.
        /// </summary>
        public TextWidgetBase TitleWidget
        {
            get { return _titleWidget.Value; }
            set 
            {
                // Null is accepted and leads to REMOVE_TITLE_WIDGET at the next commit. Any
                // TextWidgetBase other than a Button or a Label is rejected before the monitor
                // changes.
                if(value is Button || value is Label || value == null)
                    _titleWidget.Value = value; 
                else
                    throw new ArgumentException("The object passed to the TitleWidget property is not a Button or a Label.");
            }
        }

        /// <summary>
        /// Queues the one-byte RESET_LINK command right away instead of waiting for the next change
        /// commit.
        /// </summary>
        public void ResetListLink()
        {
            AddSetCommand(CreateResetListLinkCommand());
        }

        public ListActionButtonCollection ButtonActions { get { return _actionButtons.Value; } }

        internal bool AllowScreenDesignerFix
        {
            get { return _allowScreenDesignerFix; }
            set { _allowScreenDesignerFix = value; }
        }

        /// <summary>
        /// Sends a four-byte ADD_LIST_ACTION_BUTTON command (opcode, button id, action) into the
        /// form's fixed command blocks. It does not change ButtonActions itself.
        /// </summary>
        internal void AddListActionButton(Button button, ListActionForButton action)
        {
            if(button == null)
                throw new ArgumentNullException("Button is null");

            AddCmdToFormFixedCmdBlocksBeforeLastAdd(
                ProtocolFactory.CreateCommand(CreateAddButtonCommand(button.ID, action)));
        }

        /// <summary>
        /// Queues the one-byte CLEAR_LIST_ACTION_BUTTONS command into the form's fixed command
        /// blocks.
        /// </summary>
        internal void ClearListActionButtonsWithCommand()
        {
            AddCmdToFormFixedCmdBlocksBeforeLastAdd(
                ProtocolFactory.CreateCommand(CreateClearButtonsCommand()));
        }


        public Size ClientSize { get { return GetClientSize(); } }

        #endregion

        #region Misc. Private methods & properties

        private bool _allowScreenDesignerFix = false;
        #endregion

        #region Commands received from the host

        /// <summary>
        /// The base widget gets the first chance to parse. If it does not recognise the opcode,
        /// parsing restarts at startPos, and each case moves endPos past its operands. An unknown
        /// opcode leaves endPos equal to startPos and returns false, so the caller can try another
        /// parser.
        /// </summary>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            bool answer = base.ParseCommand(data, startPos, out endPos, res);

            if(!answer) //Widget did not recognize the command
            {
                endPos = startPos;

                try
                {
                    // Reads the opcode byte. Every case below starts reading its operands at the
                    // next byte.
                    switch((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.SET_NUMBER_OF_COLUMNS:
                            // The one-byte operand sets the column count of the root group, from 0
                            // to 255.
                            _rootGroup.ItemsPerRow = data[endPos++];
                            answer = true;
                            break;
                        case HermesFrontendCommand.ENABLE_SCROLLBAR:
                            // One byte is cast straight to ScrollbarMode through the property,
                            // which also marks the mode as changed.
                            this.ScrollbarMode = (ScrollbarMode)data[endPos++];
                            answer = true;
                            break;
                        case HermesFrontendCommand.SET_ROOT_RECORD_DEFINITION:
                            // Reads a two-byte record definition id. Without record definitions in
                            // the resources, a bare definition carrying only the id is created.
                            // Otherwise the id must exist, or an InvalidOperationException is
                            // thrown and then wrapped below.
                            int id = CommandBlock.GetUShort(data, endPos); endPos += 2;

                            if(res.RecordDefinitions == null)
                                _rootGroup.Definition = new RecordDefinition(id);
                            else
                            {
                                RecordDefinition definition;
                                if(!res.RecordDefinitions.ByID.TryGetValue(id, out definition))
                                    throw new InvalidOperationException(String.Format("Error when reading resources for List {0}: Can not get record definition with id {1}", this, id));
                                _rootGroup.Definition = res.RecordDefinitions.ByID[id];
                            }
                            answer = true;
                            break;
                        case HermesFrontendCommand.ADD_LIST_ACTION_BUTTON:
                            // Operands are a two-byte button id and a one-byte action.
                            // GetButtonWithIDFromParentForm throws if the id is missing or does
                            // not belong to a button.
                            int buttonId = CommandBlock.GetUShort(data, endPos); endPos += 2;
                            ListActionForButton action = (ListActionForButton)data[endPos++];
                            Button button = GetButtonWithIDFromParentForm(buttonId);
                            ButtonActions.Add(button, action);
                            answer = true;
                            break;
                        case HermesFrontendCommand.CLEAR_LIST_ACTION_BUTTONS:
                            // Only queues a clear command; the ButtonActions collection is left as
                            // it is in this case.
                            ClearListActionButtonsWithCommand();
                            answer = true;
                            break;
                        case HermesFrontendCommand.SET_TITLE_WIDGET:
                            // Takes the first leaf widget of the form whose ID matches the
                            // two-byte operand. If no widget matches, the title stays unchanged
                            // and the command still counts as parsed. A match that is not a
                            // TextWidgetBase fails the cast, and the failure is wrapped below.
                            int widgetId = CommandBlock.GetUShort(data, endPos); endPos += 2;

                            var widgets = ParentForm.GetLeafWidgets();
                            foreach(var w in widgets)
                            {
                                if(w.ID == widgetId)
                                {
                                    TitleWidget = (TextWidgetBase)w;
                                    break;
                                }
                            }
                            answer = true;
                            break;
                        case HermesFrontendCommand.REMOVE_TITLE_WIDGET:
                            TitleWidget = null;
                            answer = true;
                            break;
                        default:
                            // Steps back over the opcode so that endPos returns to startPos, and
                            // answer stays false.
                            endPos--; //return to start pos
                            break;
                    }
                }
                catch(InvalidOperationException e)
                {
                    throw new ParseWidgetException(this, "Exception while parsing List - Invalid operation", e);
                }
                catch(Exception exc)
                {
                    throw new ParseWidgetException(this, "The command cannot be parsed --> HList", exc);
                }
            }

            return answer;
        }

        /// <summary>
        /// Searches the form's leaf widgets in order and stops at the first one with a matching ID.
        /// That widget must be a Button, otherwise the method throws. If nothing matches, it also
        /// throws, so it never returns null.
        /// </summary>
        private Button GetButtonWithIDFromParentForm(int id)
        {
            Button button = null;
            var leafWidgets = ParentForm.GetLeafWidgets();
            foreach(Widget widget in leafWidgets)
            {
                if(widget.ID == id)
                {
                    if(widget is Button)
                    {
                        button = (Button)widget;
                        break;
                    }
                    else
                        throw new InvalidOperationException("Id " + id + " does not belong to a button-widget!");
                }
            }

            if(button == null)
                throw new InvalidOperationException("Button with id " + id + " does not exist in the form!");

            return button;
        }

        #endregion
        #region Create Command helpers

        /// <summary>
        /// Root layout is [APPEND_RECORD, length, data...], which is 2 + n bytes. Other groups use
        /// [APPEND_RECORD_SG, group id (2), length, data...], which is 4 + n bytes. For example, 3
        /// data bytes in group 0 give {APPEND_RECORD, 3, d0, d1, d2}. The total length must not
        /// exceed CommandBlock.MAXLENGTH.
        /// </summary>
        internal static IList<byte> CreateAppendRecordCommand(ushort groupId, IList<byte> recordData)
        {
            byte[] answer;

            if(groupId == 0)
            {
                if(recordData.Count + 2 > CommandBlock.MAXLENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAXLENGTH - 2).ToString() + " bytes.");

                answer = new byte[2 + recordData.Count];
                answer[0] = (byte)HermesFrontendCommand.APPEND_RECORD;
                // The data length is stored in a single byte.
                answer[1] = (byte)recordData.Count;
                recordData.CopyTo(answer, 2);
            }
            else
            {
                if(recordData.Count + 4 > CommandBlock.MAXLENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAXLENGTH - 2).ToString() + " bytes.");

                answer = new byte[4 + recordData.Count];
                answer[0] = (byte)HermesFrontendCommand.APPEND_RECORD_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                answer[3] = (byte)recordData.Count;
                recordData.CopyTo(answer, 4);
            }
            return answer;
        }

        /// <summary>
        /// Builds 3 bytes for the root (opcode, definition id) or 5 bytes for another group
        /// (opcode, group id, definition id). The id must fit in 16 bits.
        /// </summary>
        internal static IList<byte> CreateSetRecordDefinitionCommand(ushort groupId, int id)
        {
            if(id > 0xFFFF || id < 0)
                throw new ArgumentOutOfRangeException("templateIndex", "min = 0; max = 0xFFFF");

            List<byte> answer = new List<byte>(5);

            if(groupId == 0)
            {
                answer.Add((byte)HermesFrontendCommand.SET_RECORD_DEFINITION);
            }
            else
            {
                answer.Add((byte)HermesFrontendCommand.SET_RECORD_DEFINITION_SG);
                CommandBlock.AddShort(groupId, answer);
            }
            CommandBlock.AddShort((ushort)id, answer);

            return answer;
        }

        /// <summary>
        /// Builds 2 bytes for the root or 4 bytes for another group, with the column count in the
        /// last byte.
        /// </summary>
        internal static IList<byte> CreateSetNumberOfColumnsCommand(ushort groupId, int count)
        {
            if(count > 0xFF || count < 0)
                throw new ArgumentOutOfRangeException("count", "min = 0; max = 255");

            if(groupId == 0)
            {
                byte[] answer = new byte[2];
                answer[0] = (byte)HermesFrontendCommand.SET_NUMBER_OF_COLUMNS;
                answer[1] = (byte)count;
                return answer;
            }
            else
            {
                byte[] answer = new byte[4];
                answer[0] = (byte)HermesFrontendCommand.SET_NUMBER_OF_COLUMNS_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                answer[3] = (byte)count;
                return answer;
            }
        }

        /// <summary>
        /// Builds the append layout and then overwrites only the opcode, so the size limits and the
        /// byte positions are the same as for CreateAppendRecordCommand.
        /// </summary>
        internal static IList<byte> CreateInsertFirstRecordCommand(ushort groupId, IList<byte> recordData)
        {
            IList<byte> answer = CreateAppendRecordCommand(groupId, recordData);
            if(groupId == 0)
            {
                answer[0] = (byte)HermesFrontendCommand.INSERT_FIRST_RECORD;
            }
            else
            {
                answer[0] = (byte)HermesFrontendCommand.INSERT_FIRST_RECORD_SG;
            }
            return answer;
        }

        /// <summary>
        /// Root layout is [INSERT_RECORD, reference id (2), length, data...], which is 4 + n bytes.
        /// Other groups add the group id after the opcode, giving 6 + n bytes. The reference record
        /// id must fit in 16 bits.
        /// </summary>
        internal static IList<byte> CreateInsertRecordBeforeCommand(ushort groupId, int refRecordID, IList<byte> recordData)
        {
            if(refRecordID > 0xFFFF || refRecordID < 0)
                throw new ArgumentOutOfRangeException("refRecordID", "min = 0; max = 0xFFFF");

            byte[] answer;
            if(groupId == 0)
            {
                if(recordData.Count + 4 > CommandBlock.MAXLENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAXLENGTH - 4).ToString() + " bytes.");

                answer = new byte[4 + recordData.Count];
                answer[0] = (byte)HermesFrontendCommand.INSERT_RECORD;
                CommandBlock.SetShort((ushort)refRecordID, answer, 1);
                answer[3] = (byte)recordData.Count;
                recordData.CopyTo(answer, 4);
                return answer;
            }
            else
            {
                if(recordData.Count + 6 > CommandBlock.MAXLENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAXLENGTH - 4).ToString() + " bytes.");

                answer = new byte[6 + recordData.Count];
                answer[0] = (byte)HermesFrontendCommand.INSERT_RECORD_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                CommandBlock.SetShort((ushort)refRecordID, answer, 3);
                answer[5] = (byte)recordData.Count;
                recordData.CopyTo(answer, 6);
                return answer;
            }
        }

        /// <summary>
        /// Builds the insert-before layout and swaps in the after opcode. Positions and limits are
        /// the same as for CreateInsertRecordBeforeCommand.
        /// </summary>
        internal static IList<byte> CreateInsertRecordAfterCommand(ushort groupId, int refRecordID, IList<byte> recordData)
        {
            IList<byte> answer = CreateInsertRecordBeforeCommand(groupId, refRecordID, recordData);

            if(groupId == 0)
            {
                answer[0] = (byte)HermesFrontendCommand.INSERT_RECORD_AFTER;
            }
            else
            {
                answer[0] = (byte)HermesFrontendCommand.INSERT_RECORD_AFTER_SG;
            }
            return answer;
        }

        /// <summary>
        /// Builds 3 bytes for the root (opcode, record id) or 5 bytes for another group (opcode,
        /// group id, record id).
        /// </summary>
        internal static IList<byte> CreateRemoveRecordCommand(ushort groupId, int recordID)
        {
            if(recordID > 0xFFFF || recordID < 0)
                throw new ArgumentOutOfRangeException("recordID", "min = 0; max = 0xFFFF");

            if(groupId == 0)
            {
                byte[] answer = new byte[3];
                answer[0] = (byte)HermesFrontendCommand.REMOVE_RECORD;
                CommandBlock.SetShort((ushort)recordID, answer, 1);
                return answer;
            }
            else
            {
                byte[] answer = new byte[5];
                answer[0] = (byte)HermesFrontendCommand.REMOVE_RECORD_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                CommandBlock.SetShort((ushort)recordID, answer, 3);
                return answer;
            }
        }

        /// <summary>
        /// The root needs only the opcode. Another group adds its two-byte id, for 3 bytes in
        /// total.
        /// </summary>
        internal static IList<byte> CreateClearRecordsCommand(ushort groupId)
        {
            if(groupId == 0)
            {
                return new byte[] { (byte)HermesFrontendCommand.CLEAR_RECORDS };
            }
            else
            {
                byte[] answer = new byte[3];
                answer[0] = (byte)HermesFrontendCommand.CLEAR_RECORDS_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                return answer;
            }
        }

        /// <summary>
        /// Uses the same layout as insert-before, with the id of the record being updated in place
        /// of the reference id. That is 4 + n bytes for the root and 6 + n bytes for another group.
        /// </summary>
        internal static IList<byte> CreateUpdateRecordCommand(ushort groupId, int recordId, IList<byte> recordData)
        {
            if(recordId > 0xFFFF || recordId < 0)
                throw new ArgumentOutOfRangeException("recordID", "min = 0; max = 0xFFFF");

            byte[] answer;
            if(groupId == 0)
            {
                if(recordData.Count + 4 > CommandBlock.MAXLENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAXLENGTH - 4).ToString() + " bytes.");

                answer = new byte[4 + recordData.Count];
                answer[0] = (byte)HermesFrontendCommand.UPDATE_RECORD;
                CommandBlock.SetShort((ushort)recordId, answer, 1);
                answer[3] = (byte)recordData.Count;
                recordData.CopyTo(answer, 4);
                return answer;
            }
            else
            {
                if(recordData.Count + 6 > CommandBlock.MAXLENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAXLENGTH - 4).ToString() + " bytes.");

                answer = new byte[6 + recordData.Count];
                answer[0] = (byte)HermesFrontendCommand.UPDATE_RECORD_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                CommandBlock.SetShort((ushort)recordId, answer, 3);
                answer[5] = (byte)recordData.Count;
                recordData.CopyTo(answer, 6);
                return answer;
            }
        }

        /// <summary>
        /// The template id is one byte, from 0 to 255. The command is 4 bytes for the root and 6
        /// bytes for another group.
        /// </summary>
        internal static IList<byte> CreateUpdateRecordTemplateCommand(ushort groupId, int recordId, int templateId)
        {
            if(recordId > 0xFFFF || recordId < 0)
                throw new ArgumentOutOfRangeException("recordID", "min = 0; max = 0xFFFF");
            if(templateId > 0xFF || templateId < 0)
                throw new ArgumentOutOfRangeException("templateID", "min = 0; max = 0xFF");

            if(groupId == 0)
            {
                byte[] answer = new byte[4];
                answer[0] = (byte)HermesFrontendCommand.UPDATE_RECORD_TEMPLATE;
                CommandBlock.SetShort((ushort)recordId, answer, 1);
                answer[3] = (byte)templateId;
                return answer;
            }
            else
            {
                byte[] answer = new byte[6];
                answer[0] = (byte)HermesFrontendCommand.UPDATE_RECORD_TEMPLATE_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                CommandBlock.SetShort((ushort)recordId, answer, 3);
                answer[5] = (byte)templateId;
                return answer;
            }
        }

        /// <summary>
        /// Builds 2 bytes for the root or 4 bytes for another group, with the template byte last.
        /// </summary>
        internal static IList<byte> CreateUpdateGroupTemplateCommand(ushort groupId, int templateId)
        {
            if(templateId > 0xFF || templateId < 0)
                throw new ArgumentOutOfRangeException("templateID", "min = 0; max = 0xFF");

            if(groupId == 0)
            {
                byte[] answer = new byte[2];
                answer[0] = (byte)HermesFrontendCommand.UPDATE_GROUP_TEMPLATE;
                answer[1] = (byte)templateId;
                return answer;
            }
            else
            {
                byte[] answer = new byte[4];
                answer[0] = (byte)HermesFrontendCommand.UPDATE_GROUP_TEMPLATE_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                answer[3] = (byte)templateId;
                return answer;
            }
        }

        /// <summary>
        /// Root layout is [UPDATE_RECORD_CELL, record id (2), cell index, length, data...], which
        /// is 5 + n bytes. Other groups add the group id after the opcode, giving 7 + n bytes. Both
        /// the cell index and the length are single bytes.
        /// </summary>
        internal static IList<byte> CreateUpdateRecordCellCommand(ushort groupId, int recordId, int cellIndex, IList<byte> cellData)
        {
            if(recordId > 0xFFFF || recordId < 0)
                throw new ArgumentOutOfRangeException("recordID", "min = 0; max = 0xFFFF");
            if(cellIndex > 0xFF || cellIndex < 0)
                throw new ArgumentOutOfRangeException("cellIndex", "min = 0; max = 0xFF");

            byte[] answer;
            if(groupId == 0)
            {
                if(cellData.Count + 5 > CommandBlock.MAXLENGTH)
                    throw new ArgumentOutOfRangeException("cellData", "The maximum length of the commands data is " + (CommandBlock.MAXLENGTH - 4).ToString() + " bytes.");

                answer = new byte[5 + cellData.Count];
                answer[0] = (byte)HermesFrontendCommand.UPDATE_RECORD_CELL;
                CommandBlock.SetShort((ushort)recordId, answer, 1);
                answer[3] = (byte)cellIndex;
                answer[4] = (byte)cellData.Count;
                cellData.CopyTo(answer, 5);
                return answer;
            }
            else
            {
                if(cellData.Count + 7 > CommandBlock.MAXLENGTH)
                    throw new ArgumentOutOfRangeException("cellData", "The maximum length of the commands data is " + (CommandBlock.MAXLENGTH - 4).ToString() + " bytes.");

                answer = new byte[7 + cellData.Count];
                answer[0] = (byte)HermesFrontendCommand.UPDATE_RECORD_CELL_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                CommandBlock.SetShort((ushort)recordId, answer, 3);
                answer[5] = (byte)cellIndex;
                answer[6] = (byte)cellData.Count;
                cellData.CopyTo(answer, 7);
                return answer;
            }
        }

        /// <summary>
        /// Builds 3 bytes for the root (opcode, record set id) or 5 bytes for another group
        /// (opcode, group id, record set id).
        /// </summary>
        internal static IList<byte> CreateLoadRecordSetCommand(ushort groupId, int recordSetId)
        {
            if(recordSetId > 0xFFFF || recordSetId < 0)
                throw new ArgumentOutOfRangeException("recordSetId", "min = 0; max = 0xFFFF");

            if(groupId == 0)
            {
                byte[] answer = new byte[3];
                answer[0] = (byte)HermesFrontendCommand.LOAD_RECORD_SET;
                CommandBlock.SetShort((ushort)recordSetId, answer, 1);
                return answer;
            }
            else
            {
                byte[] answer = new byte[5];
                answer[0] = (byte)HermesFrontendCommand.LOAD_RECORD_SET_SG;
                CommandBlock.SetShort(groupId, answer, 1);
                CommandBlock.SetShort((ushort)recordSetId, answer, 3);
                return answer;
            }
        }

        /// <summary>
        /// The parent group selects the variant. The new group's id is always written last, so the
        /// command is 5 bytes under the root and 7 bytes under another group.
        /// </summary>
        internal static IList<byte> CreateCreateGroupCommand(ushort parentGroupId, int parentItemId, ushort newGroupId)
        {
            if(parentItemId > 0xFFFF || parentItemId < 0)
                throw new ArgumentOutOfRangeException("itemId", "min = 0; max = 0xFFFF");

            byte[] answer;
            if(parentGroupId == 0)
            {
                answer = new byte[5];
                answer[0] = (byte)HermesFrontendCommand.CREATE_GROUP;
                CommandBlock.SetShort((ushort)parentItemId, answer, 1);
                CommandBlock.SetShort(newGroupId, answer, 3);
                return answer;
            }
            else
            {
                answer = new byte[7];
                answer[0] = (byte)HermesFrontendCommand.CREATE_GROUP_SG;
                CommandBlock.SetShort(parentGroupId, answer, 1);
                CommandBlock.SetShort((ushort)parentItemId, answer, 3);
                CommandBlock.SetShort(newGroupId, answer, 5);
                return answer;
            }
        }

        /// <summary>
        /// Neither id is range-checked here. The casts to ushort keep only the low 16 bits, so
        /// 0x10001 would be written as 1.
        /// </summary>
        internal static IList<byte> CreateEnsureVisibleCommand(int groupId, int recordId)
        {
            byte[] answer;
            if(groupId == 0)
            {
                answer = new byte[3];
                answer[0] = (byte)HermesFrontendCommand.ENSURE_VISIBLE;
                CommandBlock.SetShort((ushort)recordId, answer, 1);
                return answer;
            }
            else
            {
                answer = new byte[5];
                answer[0] = (byte)HermesFrontendCommand.ENSURE_VISIBLE_SG;
                CommandBlock.SetShort((ushort)groupId, answer, 1);
                CommandBlock.SetShort((ushort)recordId, answer, 3);
                return answer;
            }
        }

        /// <summary>
        /// Uses the same layout and the same unchecked ushort casts as CreateEnsureVisibleCommand.
        /// </summary>
        internal static IList<byte> CreateSetTopRecordCommand(int groupId, int recordId)
        {
            byte[] answer;
            if (groupId == 0)
            {
                answer = new byte[3];
                answer[0] = (byte)HermesFrontendCommand.SET_TOP_RECORD;
                CommandBlock.SetShort((ushort)recordId, answer, 1);
                return answer;
            }
            else
            {
                answer = new byte[5];
                answer[0] = (byte)HermesFrontendCommand.SET_TOP_RECORD_SG;
                CommandBlock.SetShort((ushort)groupId, answer, 1);
                CommandBlock.SetShort((ushort)recordId, answer, 3);
                return answer;
            }
        }

        /// <summary>
        /// Two bytes: the opcode, then the current mode's numeric value.
        /// </summary>
        private IList<byte> CreateSetScrollbarMode(ObjectChangeMonitor<ScrollbarMode> scrollbarMode)
        {
            return new byte[2] { (byte)HermesFrontendCommand.ENABLE_SCROLLBAR, (byte)scrollbarMode.Value };
        }

        /// <summary>
        /// Five bytes: the opcode, the record set id, then the record definition id. The target,
        /// its RecordSet and its RecordDefinition must all be non-null.
        /// </summary>
        private IList<byte> CreateSetResetTarget(RecordSetViewData resetTarget)
        {
            List<byte> buf = new List<byte>();
            buf.Add((byte)HermesFrontendCommand.SET_RECORD_SET_RESET_TARGET);
            CommandBlock.AddShort((ushort)resetTarget.RecordSet.Id, buf);
            CommandBlock.AddShort((ushort)resetTarget.RecordDefinition.ID, buf);
            return buf;
        }

        /// <summary>
        /// Unlike most builders, COLLAPSE and EXPAND have no separate root form. The group id,
        /// which may be 0, is always written, followed by the mode byte, for 4 bytes in total.
        /// </summary>
        internal static IList<byte> CreateCollapseCommand(ushort groupId, byte mode)
        {
            byte[] answer = new byte[4];
            answer[0] = (byte)HermesFrontendCommand.COLLAPSE;
            CommandBlock.SetShort(groupId, answer, 1);
            answer[3] = mode;
            return answer;
        }

        internal static IList<byte> CreateExpandCommand(ushort groupId, byte mode)
        {
            byte[] answer = new byte[4];
            answer[0] = (byte)HermesFrontendCommand.EXPAND;
            CommandBlock.SetShort(groupId, answer, 1);
            answer[3] = mode;
            return answer;
        }

        /// <summary>
        /// Four bytes: the opcode, the button id and the action byte. The id is written with
        /// CommandBlock.SetShort, like the other commands.
        /// </summary>
        internal static IList<byte> CreateAddButtonCommand(int buttonId, ListActionForButton action)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)HermesFrontendCommand.ADD_LIST_ACTION_BUTTON);

            byte[] idPart = new byte[2];
            CommandBlock.SetShort((ushort)(buttonId), idPart, 0);
            data.AddRange(idPart);

            data.Add((byte)action);

            return data.ToArray();
        }

        /// <summary>
        /// Three bytes: the opcode, then the id of the title widget.
        /// </summary>
        internal static IList<byte> CreateSetTitleWidgetCommand(int widgetId)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)HermesFrontendCommand.SET_TITLE_WIDGET);

            byte[] idPart = new byte[2];
            CommandBlock.SetShort((ushort)(widgetId), idPart, 0);
            data.AddRange(idPart);

            return data.ToArray();
        }

        internal static IList<byte> CreateClearButtonsCommand()
        {
            return new byte[] { (byte)HermesFrontendCommand.CLEAR_LIST_ACTION_BUTTONS };
        }

        internal static IList<byte> CreateResetListLinkCommand()
        {
            return new byte[] { (byte)HermesFrontendCommand.RESET_LINK };
        }

        internal static IList<byte> CreateRemoveTitleWidgetCommand()
        {
            return new byte[] { (byte)HermesFrontendCommand.REMOVE_TITLE_WIDGET };
        }

        #endregion

        #region Transmit commands to the host

        /// <summary>
        /// Commands are emitted in this order: the base widget's, changed scrollbar mode, reset
        /// target and title widget, then the root group's changes. Ensure-visible and set-top
        /// commands are appended last unless the commit already sent them. With clear false, the
        /// monitors keep their changes and the same commands are produced again on the next call.
        /// </summary>
        internal override ICommandList GetCommandsInternal(bool clear)
        {
            ICommandList list = ProtocolFactory.CreateCommandList();

            list.Add(base.GetCommandsInternal(clear));

            // Runs before the root group is checked for changes, so that any pending expand or
            // collapse change is part of the same commit.
            _rootGroup.UpdateExpandCollapseState();

            if(_scrollbarMode.IsChanged)
            {
                list.Add(ProtocolFactory.CreateCommand(CreateSetScrollbarMode(_scrollbarMode)));
                if(clear) _scrollbarMode.AcceptChanges();
            }
            if(_resetTarget.IsChanged)
            {
                list.Add(ProtocolFactory.CreateCommand(CreateSetResetTarget((RecordSetViewData)_resetTarget)));
                if(clear) _resetTarget.AcceptChanges();
            }
            if(_titleWidget.IsChanged)
            {
                if(_titleWidget.Value == null)
                {
                   list.Add(ProtocolFactory.CreateCommand(CreateRemoveTitleWidgetCommand()));
                }
                else
                {
                    // The title command carries the widget's _ID field; a null value sends
                    // REMOVE_TITLE_WIDGET instead.
                    int id = _titleWidget.Value._ID;
                    list.Add(ProtocolFactory.CreateCommand(CreateSetTitleWidgetCommand(id)));
                }
                if(clear) _titleWidget.AcceptChanges();
            }

            // The context gives the commit the group manager for newly created groups, the clear
            // flag, and the two pending snapshots. The commit reports back through EnsuredVisible
            // and SetTopRecord.
            CommitContext context = new CommitContext(_groupIdManager, clear, _ensureVisibleRecord, _newTopRecord);

            if(_rootGroup.IsChanged)
            {
                list.Add(_rootGroup.CommitChanges(null, context, ListGroupCommandBuilder.ManualExpandCollapseMode.None));
            }

            if(context.EnsureVisibleRecord != null && context.EnsuredVisible == false)
            {
                // The group id comes from the snapshot's item, so a record in a subgroup produces
                // the _SG variant.
                list.Add(ProtocolFactory.CreateCommand(CreateEnsureVisibleCommand(context.EnsureVisibleRecord.Item.Group.Group.GroupId, context.EnsureVisibleRecord.Item.Id)));
            }

            if (context.NewTopRecord != null && context.SetTopRecord == false)
            {
                list.Add(ProtocolFactory.CreateCommand(CreateSetTopRecordCommand(context.NewTopRecord.Item.Group.Group.GroupId, context.NewTopRecord.Item.Id)));
            }

            // Both snapshots are dropped even when clear is false, so a later call does not repeat
            // them.
            _ensureVisibleRecord = null;
            _newTopRecord = null;

            return list;
        }

        #endregion

        #region Commands received from the host

        /// <summary>
        /// Blocks addressed to another widget id are refused. A block may hold several packets one
        /// after another; each parser returns how many bytes it used, and the loop moves on by that
        /// amount.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if(ID != data.ID)
                return false;

            for(int i = 0; i < data.CommandData.Count;)
            {
                // Each packet gets a view that starts at its own opcode, so every parser reads its
                // fields from fixed offsets beginning at 0.
                DataPackageView pack = data.CommandData.GetSubView(i, data.CommandData.Count - i);

                switch((BwCommands)pack[0])
                {
                    case BwCommands.BWLIST_CELL_EVENT:
                        i += ParseCellEvent(pack);
                        break;
                    case BwCommands.BWLIST_EXPANDED:
                        i += ParseExpanded(pack);
                        break;
                    case BwCommands.BWLIST_COLLAPSED:
                        i += ParseCollapsed(pack);
                        break;
                    case BwCommands.BWLIST_LIST_DATA:
                        i += ParseListData(pack);
                        break;
                    case BwCommands.BWLIST_LIST_LINK_FOLLOWED:
                        i += ParseListLinkFollowed(pack);
                        break;
                    case BwCommands.BWLIST_LINK_RESET:
                        i += ParseLinkReset(pack);
                        break;
                    default:
                        // An unknown opcode hands the whole block, not just the rest, to the base
                        // widget. Packets already handled in this loop stay handled.
                        return base.DecodeReceivedCommandBlock(data);
                }
            }
            return true;
        }

        /// <summary>
        /// Packet layout: opcode, group id at 1, record id at 3, cell id at 5, length at 6, event
        /// type at 7, payload from 8. The loop advances by the length byte, so that byte is treated
        /// as the size of the whole packet.
        /// </summary>
        private int ParseCellEvent(DataPackageView pack)
        {
            ushort groupId = CommandBlock.GetUShort(pack, 1);
            int recordId = CommandBlock.GetUShort(pack, 3);
            int cellId = pack[5];
            int length = pack[6];
            int retVal = length;
            CellEventType type = (CellEventType)pack[7];

            IRecord record = null;

            // Without a linked set, an unknown group id leaves record null. With a linked set, the
            // group id is ignored and only the record id is used.
            if(_linkedRecordSet == null)
            {
                GALVONIA.ZalmetroDRV.Hermes.Data.ListGroup tmpgroup;
                if(_groups.TryGetValue(groupId, out tmpgroup))
                    record = tmpgroup.GetById(recordId);
            }
            else
                record = _linkedRecordSet[recordId];

            if(record == null)
            {
                // A record that cannot be found raises EventFromInvalidListItem instead of a cell
                // event.
                OnEventFromInvalidListItem(groupId, recordId);
            }
            else
            {
                switch(type)
                {
                    // The button click payload is x at 8 and y at 10. A region click has the
                    // region byte at 8 and then x and y at 9 and 11. Event types not listed here
                    // are ignored.
                    case CellEventType.BUTTON_CLICK:
                        if(_cellButtonClick != null)
                            _cellButtonClick(this, new ListCellButtonClickEventArgs(record,
                               cellId, new Point(
                               CommandBlock.GetUShort(pack, 8),
                               CommandBlock.GetUShort(pack, 10))));
                        break;
                    case CellEventType.REGION_CLICK:
                        if(_cellRegionClick != null)
                            _cellRegionClick(this, new ListCellRegionClickEventArgs(record,
                                cellId, pack[8],
                                new Point(CommandBlock.GetUShort(pack, 9),
                                CommandBlock.GetUShort(pack, 11))));
                        break;
                    // Gestures use the five bytes from CreateGesture. A region gesture puts its
                    // region byte at 8 first, so the gesture starts at 9.
                    case CellEventType.CELL_GESTURE:
                        if(_cellGesture != null)
                            _cellGesture(this, new ListCellGestureEventArgs(record,
                                cellId, CreateGesture(pack, 8)));
                        break;
                    case CellEventType.CELL_REGION_GESTURE:
                        if(_cellRegionGesture != null)
                            _cellRegionGesture(this, new ListCellRegionGestureEventArgs(record,
                                cellId, pack[8], CreateGesture(pack, 9)));
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fixed 5-byte packet: opcode, group id, record id. Only ListItem records are told;
        /// missing records or other record types are skipped without raising
        /// EventFromInvalidListItem.
        /// </summary>
        private int ParseExpanded(DataPackageView pack)
        {
            ushort groupId = CommandBlock.GetUShort(pack, 1);
            int recordId = CommandBlock.GetUShort(pack, 3);
            IRecord record = null;

            if(_linkedRecordSet == null)
            {
                GALVONIA.ZalmetroDRV.Hermes.Data.ListGroup recGrp;
                if(_groups.TryGetValue(groupId, out recGrp))
                    record = recGrp.GetById(recordId);
            }
            else
                record = _linkedRecordSet[recordId];

            ListItem li = record as ListItem;

            if(li != null)
                li.OnExpanded();

            return 5;
        }

        /// <summary>
        /// Mirrors ParseExpanded. It uses the same five-byte layout and calls OnCollapsed instead.
        /// </summary>
        private int ParseCollapsed(DataPackageView pack)
        {
            ushort groupId = CommandBlock.GetUShort(pack, 1);
            int recordId = CommandBlock.GetUShort(pack, 3);
            IRecord record = null;

            if(_linkedRecordSet == null)
            {
                GALVONIA.ZalmetroDRV.Hermes.Data.ListGroup recGrp;
                if(_groups.TryGetValue(groupId, out recGrp))
                    record = recGrp.GetById(recordId);
            }
            else
                record = _linkedRecordSet[recordId];

            ListItem li = record as ListItem;

            if(li != null)
                li.OnCollapsed();

            return 5;
        }

        /// <summary>
        /// Each fragment is the opcode, a FIRST/LAST flag byte, a one-byte length at offset 2, then
        /// that many data bytes from offset 3. A fragment with FIRST set starts a new buffer and
        /// drops any partial one. A fragment without a preceding FIRST throws.
        /// </summary>
        private int ParseListData(DataPackageView pack)
        {
            ListPackage package = (ListPackage)pack[1];
            int length = 0;
            int p = 2;
            length = CommandBlock.GetUShort(pack, ref p);

            if((package & ListPackage.FIRST) != 0)
                _listData = new List<byte>();
            if(_listData == null)
                throw new InvalidOperationException("Received LIST_DATA command but missing the first telegram!");

            // Copies this fragment's data bytes into the buffer. For pack[2] = 10, bytes 3 to 12
            // are appended and the method returns 13.
            for(int i = 3; i < pack[2] + 3; i++)
                _listData.Add(pack[i]);

            // One package may carry both FIRST and LAST, which the enum values 1 and 2 allow
            // together as 3.
            if((package & ListPackage.LAST) != 0)
            {
                // The root definition must be known, because GetModifiedRecords uses it to decide
                // which cells carry values in the data.
                if(_rootGroup == null || _rootGroup.Definition == null)
                    throw new InvalidOperationException("List does not know its RecordDefinition!");
                
                int pos = 0;
                // The assembled data starts with a type byte, a flags byte, a group id and a
                // record id, followed by the root record block. Flags with bit 0x80 clear, such as
                // 0x00, mark the main level; 0x80 does not.
                byte type = _listData[pos++];
                byte flags = _listData[pos++];
                bool isMainLevel = (flags & 0x80) == 0;

                ushort groupId = CommandBlock.GetUShort(_listData, ref pos);
                ushort recordId = CommandBlock.GetUShort(_listData, ref pos);
                IRecord refRecord = null;

                List<IRecord> modifiedRecords = GetModifiedRecords(_rootGroup, _listData, ref pos);

                // A reference record is looked up only on the main level. Group 0 resolves it
                // here; a nonzero group id is resolved inside the group loop below.
                if(isMainLevel)
                {
                    if(groupId == 0)
                    {
                        if(_linkedRecordSet == null)
                            refRecord = _rootGroup.Group.Records.GetById(recordId);
                        else
                            refRecord = _linkedRecordSet[recordId];
                    }
                }

                // The two-byte group count is followed, for each group, by its id and a record
                // block in the same format as the root block.
                int nrOfGroups = CommandBlock.GetUShort(_listData, ref pos);

                if(nrOfGroups > 0 && _linkedRecordSet != null)
                    throw new InvalidOperationException("Cannot handle hierarchy in linked lists!");

                for(int i = 0; i < nrOfGroups; i++)
                {
                    ushort gId = CommandBlock.GetUShort(_listData, ref pos);
                    ListGroup group = null;
                    // Every group id in the data must already be known to this list; otherwise the
                    // whole transfer fails.
                    if(!_groups.TryGetValue(gId, out group))
                        throw new InvalidOperationException("Offline List-data contain unknown group-id: " + gId);

                    if(isMainLevel && gId == groupId)
                        refRecord = group.Group.Records.GetById(recordId);
                    
                    modifiedRecords.AddRange(GetModifiedRecords(group, _listData, ref pos));
                }

                // Subscribers get the reference record, which may be null, and every record whose
                // values were updated, root records first.
                if(_listReceivedOfflineData != null)
                    _listReceivedOfflineData(this, new ListReceivedOfflineDataEventArgs(refRecord, modifiedRecords));

                // Resetting the buffer means the next LIST_DATA must start with FIRST again.
                _listData = null;
            }
            return pack[2] + 3;
        }

        /// <summary>
        /// A one-byte packet that switches record lookups to the reset target's record set. With no
        /// ResetTarget set, reading .RecordSet throws a NullReferenceException.
        /// </summary>
        private int ParseLinkReset(DataPackageView pack)
        {
            _linkedRecordSet = _resetTarget.Value.RecordSet;
            if(_linkReset != null)
                _linkReset(this, EventArgs.Empty);

            return 1;
        }

        /// <summary>
        /// Fixed 6-byte packet: opcode, group id, record id, cell index. Group 0 uses the root
        /// directly; any other group id must be registered, or the method throws.
        /// </summary>
        private int ParseListLinkFollowed(DataPackageView pack)
        {
            ushort groupId = CommandBlock.GetUShort(pack, 1);
            ushort recordId = CommandBlock.GetUShort(pack, 3);
            int cellIndex = pack[5];

            IRecord record = null;

            if(_linkedRecordSet == null)
            {
                ListGroup grp = _rootGroup;
                if(groupId != 0)
                    if(!_groups.TryGetValue(groupId, out grp))
                        throw new InvalidOperationException("Link-Follows event contains unknown group-id: " + groupId);
                record = grp.Group.Records.GetById(recordId);
            }
            else
                record = _linkedRecordSet[(int)recordId];

            // A missing record raises EventFromInvalidListItem and still consumes 6 bytes, so the
            // packets that follow in the block stay aligned.
            if(record == null)
            {
                OnEventFromInvalidListItem(groupId, recordId);
                return 6;
            }

            // The followed cell must hold a RecordSetViewData. Its record set becomes the lookup
            // target for all later events, and after that LIST_DATA with groups is refused.
            _linkedRecordSet = ((RecordSetViewData)record.Cells[cellIndex].Value).RecordSet;

            if(_linkFollowed != null)
                _linkFollowed(this, new LinkFollowedEventArgs(record, cellIndex));

            return 6;
        }


        /// <summary>
        /// Reads one record block at pos and moves pos past it. Only cells of type Word appear in
        /// the data, one ushort each in definition order. For cells [Text, Word, Text, Word], each
        /// record is its id followed by values for cells 1 and 3, which is 6 bytes.
        /// </summary>
        private List<IRecord> GetModifiedRecords(ListGroup group, IList<byte> data, ref int pos)
        {
            List<IRecord> records = new List<IRecord>();

            RecordDataDefinition definition = null; 
            // The cell layout comes from the group's definition, or from the linked set's
            // definition when a link is active, so it matches where the records are looked up.
            if(_linkedRecordSet == null)
                definition = group.Definition.DataDefinition; 
            else
                definition = _linkedRecordSet.Definition;

            List<int> fixedTypeCellIDs = new List<int>();
            for(int j = 0; j < definition.Cells.Count; j++)
            {
                if(definition.Cells[j].Type == CellType.Word)
                    fixedTypeCellIDs.Add(j);
            }

            // The block starts with a two-byte record count. Each record found is updated in place
            // through SetValueInternal and added to the returned list.
            int recordCount = CommandBlock.GetUShort(data, ref pos);
            for(int j = 0; j < recordCount; j++)
            {
                int recordID = CommandBlock.GetUShort(data, ref pos);
                IRecord rec = null;
                if(_linkedRecordSet == null)
                {
                    rec = group.Group.Records.GetById(recordID);
                }
                else
                {
                    rec = _linkedRecordSet[recordID];
                }
                for(int k = 0; k < fixedTypeCellIDs.Count; k++)
                    rec.Cells[fixedTypeCellIDs[k]].SetValueInternal(CommandBlock.GetUShort(data, ref pos));

                records.Add(rec);
            }
            return records;
        }

        private void OnEventFromInvalidListItem(ushort groupId, int recordId)
        {
            if(_eventFromInvalidListItem != null)
                _eventFromInvalidListItem(this, new EventFromInvalidListItemEventArgs(groupId, recordId));
        }

        /// <summary>
        /// Reads five bytes from startIndex: the gesture type byte, then two-byte x and y
        /// coordinates at startIndex + 1 and + 3.
        /// </summary>
        private Gesture CreateGesture(DataPackageView pack, int startIndex)
        {
            GestureType type = (GestureType)pack[startIndex];
            Point point = new Point(
                                CommandBlock.GetUShort(pack, startIndex + 1), 
                                CommandBlock.GetUShort(pack, startIndex + 3));
            return new Gesture(type, point);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Dictionary.Add throws on an id that is already present, so a group id must be released
        /// before it is assigned again.
        /// </summary>
        internal void GroupAssigned(ListGroup group)
        {
            _groups.Add((ushort)group.Group.GroupId, group);
        }

        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        internal void GroupReleased(ListGroup group)
        {
            _groups.Remove((ushort)group.Group.GroupId);
        }

        /// <summary>
        /// Returns null for an unknown id. GroupManager relies on this null to find a free id.
        /// </summary>
        internal ListGroup GetGroup(ushort groupId)
        {
            ListGroup ret;
            _groups.TryGetValue(groupId, out ret);
            return ret;
        }


        #endregion

        #region IGroupIdManager

        internal interface IGroupManager
        {
            void AssignGroupId(ListGroup group);
            void ReleaseGroupId(ListGroup group);
        }

        private GroupManager _groupIdManager = null;

        /// <summary>
        /// Hands out group ids by scanning upward from _nextId for the first id with no entry in
        /// _groups. In the default unchecked context the ushort wraps from 0xFFFF to 0. Id 0 is
        /// held by the root group, so it is always skipped. Released ids are reused only when the
        /// scan comes back around to them.
        /// </summary>
        private class GroupManager : IGroupManager
        {
            private readonly List _list;
            /// <summary>
            /// Starts at 1 because 0 belongs to the root group.
            /// </summary>
            private ushort _nextId = 1;

            public GroupManager(List list)
            {
                _list = list;
            }

            public void AssignGroupId(ListGroup group)
            {
                ushort firstTested = _nextId;

                while(true)
                {
                    // Example: with ids 1 and 2 in use and _nextId at 1, ids 1 and 2 are skipped,
                    // 3 is assigned and registered, and _nextId becomes 4.
                    if(_list.GetGroup(_nextId) == null)
                    {
                        group.Group.GroupId = _nextId++;
                        _list.GroupAssigned(group);
                        return;
                    }
                    _nextId++;
                    // Coming back to the starting id means every value was checked and none was
                    // free.
                    if(firstTested == _nextId)
                        throw new InvalidOperationException(String.Format("Can not get a new group Id, 0xffff groups already in use. For List {0}", _list));
                }
            }
            /// <summary>
            /// Only removes the group from the table; _nextId stays where it is.
            /// </summary>
            public void ReleaseGroupId(ListGroup group)
            {
                _list.GroupReleased(group);
            }

        }

        /// <summary>
        /// Carries the list's state into ListGroup.CommitChanges for one GetCommandsInternal call.
        /// It gives access to the id manager, the clear flag and the pending snapshots, and
        /// collects the flags that tell whether the commit already sent the ensure-visible or
        /// set-top command.
        /// </summary>
        internal class CommitContext
        {
            private readonly IGroupManager _idManager;
            private readonly ListGroup.ItemSnapshotEntry _ensureVisibleRecord;
            private readonly ListGroup.ItemSnapshotEntry _newTopRecord;
            private bool _ensuredVisible = false;
            private bool _setTopRecord = false;
            /// <summary>
            /// Holds the clear argument of GetCommandsInternal.
            /// </summary>
            private readonly bool _transmitting;

            public IGroupManager IdManager { get { return _idManager; } }
            public bool IsTransmitting { get { return _transmitting; } }
            public ListGroup.ItemSnapshotEntry EnsureVisibleRecord { get { return _ensureVisibleRecord; } }
            public ListGroup.ItemSnapshotEntry NewTopRecord { get { return _newTopRecord; } }

            /// <summary>
            /// This can be used to report back if the ensure visible command has been send (if any)
            /// If this is false after committing, we have to put the command into the input commandlist
            /// </summary>
            public bool EnsuredVisible { get { return _ensuredVisible; } set { _ensuredVisible = value; } }

            /// <summary>
            /// Works like EnsuredVisible, but for the set-top-record command.
            /// </summary>
            public bool SetTopRecord { get { return _setTopRecord; } set { _setTopRecord = value; } }


            public CommitContext(IGroupManager idManager, bool transmitting, ListGroup.ItemSnapshotEntry ensureVisibleRecord, ListGroup.ItemSnapshotEntry newTopRecord)
            {
                this._idManager = idManager;
                this._ensureVisibleRecord = ensureVisibleRecord;
                this._newTopRecord = newTopRecord;
                this._transmitting = transmitting;
            }

        }
        #endregion

        /// <summary>
        /// Bit flags in the second byte of a LIST_DATA packet. FIRST starts the reassembly buffer
        /// and LAST triggers decoding.
        /// </summary>
        private enum ListPackage : byte
        {
            FIRST = 1,
            LAST = 2,
        }

        private enum ListPostbackType : byte
        {
            COUNTERLIST = 1,
        }

    }
}
