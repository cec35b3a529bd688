/*
 * Manages a device's form service. It keeps a registry of attached forms and widgets by ID and by
 * name, queues the commands that create, update and destroy forms, and assembles them into one
 * ordered command list. Outgoing commands move from widgets and the service's own command builder,
 * through GetCommands, into the device's command list via TransferCmdsToOutBuffer. That transfer
 * runs when the device is about to save command blocks and after each received block is decoded.
 * Received blocks are routed to the widget with the matching ID. The same registry is used to save
 * a form to a file and to parse one back from resource bytes, usually through a device-less
 * instance built around a resources object.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Hermes.Forms;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using NLog;


namespace GALVONIA.ZalmetroDRV.Hermes
{
    /// <summary>
    /// Acts as the root container for forms: widgets attached here get it as Parent and share its
    /// ID provider.
    /// </summary>
    internal class Frontend : ServiceBase, IFrontend, GALVONIA.ZalmetroDRV.Hermes.Forms.IWidgetContainer
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.Hermes.Frontend");

        private IMacros   _macroService = null;
        /// <summary>
        /// IDs whose form commands GetCommands emits after all other forms, in submission order;
        /// GetCommands empties this list on every call.
        /// </summary>
        private LinkedList<int> _lastFormIds = new LinkedList<int>();

        private IResources _resources = null;

        /// <summary>
        /// Every attached widget, including the sub-widgets of attached forms, keyed by ID;
        /// received and parsed command blocks are looked up here.
        /// </summary>
        private IDictionary<int, Widget> _childs = new Dictionary<int, Widget>();
        /// <summary>
        /// Forms only, keyed by name; AddChild rejects a second form with a name already present.
        /// </summary>
        private IDictionary<string, Form> _formsByName = new Dictionary<string, Form>();
        /// <summary>
        /// Pending create-form commands by form ID, sent together in one block with ID 0 and
        /// dropped when GetCommands clears.
        /// </summary>
        private IDictionary<int, ICommand> _formCreateCommands = new Dictionary<int, ICommand>();

        internal static bool IdsOfWidgetsFromResourcesMayBeReleased = false;
        private bool _allowScreenDesignerFix = false;

        /// <summary>
        /// Already complete command blocks, such as destroy commands or gathered output, placed
        /// first in the next command list.
        /// </summary>
        private ICommandList _fixedOutCmdBLocks = ProtocolFactory.CreateCommandList();

        /// <summary>
        /// Set by ParseServiceCommands when a CREATE_FORM is parsed; ParseForm returns it.
        /// </summary>
        private Form _lastParsedForm = null;
        /// <summary>
        /// Builder collecting service-level commands, created lazily by the Commands property.
        /// </summary>
        private IHermes _tmpIfDeviceNotSpecified;

        /// <summary>
        /// Subscribes to the device's pre-save event so that pending frontend commands move to the
        /// device before it saves its command blocks.
        /// </summary>
        internal Frontend(IHermesDevice targetDevice)
            : base(targetDevice, HermesService.FRONTEND)
        {
            ((HermesDevice)targetDevice).PreSaveCommandBlocks += new EventHandler(_target_PreSaveCommandBlockst);
            _resources = ResourcesImpl.GetRessources(targetDevice);
        }

        /// <summary>
        /// Device-less instance used to parse form resources against the given resources and their
        /// ID provider.
        /// </summary>
        internal Frontend(IResources res)
            : base(HermesService.FRONTEND)
        {
            _resources = res;
        }

        /// <summary>
        /// Must be called after construction. It takes the given macro service, creates one for the
        /// device when none is given and a device exists, and hooks decoding of received blocks.
        /// </summary>
        internal void Init(IMacros macroService)
        {
            _macroService = macroService;

            if (_macroService == null)
            {
                if (Device != null)
                    _macroService = ServiceFactory.CreateMacros(Device);
            }

            ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(DecodeReceivedCommandBlock);
        }
        


        /// <summary>
        /// The builder is created on first access and kept, so commands added through it accumulate
        /// until GetCommands clears its list.
        /// </summary>
        override public IHermes Commands
        {
            get
            {
                if (_tmpIfDeviceNotSpecified == null)
                    _tmpIfDeviceNotSpecified = new HermesCommandBuilder();

                return _tmpIfDeviceNotSpecified;
            }
        }

        /// <summary>
        /// Raised when a form cannot be attached because another form with the same name is
        /// attached; ToString appends the widget and the device when they are known.
        /// </summary>
        internal class AttachException : Exception
        {
            private Widget _widget;
            private IDevice _device;

            internal AttachException(string message, Widget widgetWhereAttachFailed, IDevice deviceWhereAttachFailed) : base(message)
            {
                _widget = widgetWhereAttachFailed;
                _device = deviceWhereAttachFailed;
            }


            public override string ToString()
            {
                StringBuilder sb = new StringBuilder(base.ToString());

                if( _widget != null )
                    sb.Append("\nwidget=" + _widget.ToString());

                if( _device != null )
                    sb.Append("\nDevice=" + _device.ToString());

                return sb.ToString();
            }
        }

        /// <summary>
        /// Detaches every child and empties both registries and the fixed blocks. It then calls
        /// GetCommands only for its clearing effect, which discards pending builder and create-form
        /// commands and releases marked IDs.
        /// </summary>
        internal void Reset()
        {
            foreach (Widget child in _childs.Values)
                child.Parent = null;

            _childs.Clear();
            _formsByName.Clear();

            _fixedOutCmdBLocks.Clear();
            GetCommands();
        }

        /// <summary>
        /// Registers an existing form and all its sub-widgets. An ID outside 1 to 36863 is replaced
        /// by a freshly allocated one; otherwise that exact ID is reserved in the provider.
        /// AddChild throws on a duplicate name or ID.
        /// </summary>
        internal void AttacheForm(Form f)
        {
            _logger.Debug("Frontend.AttacheForm - f.Name=" + f.Name + "; f.ID=" + f.ID.ToString());
            f.Parent = this;
            f.IDProvider = IDProvider;

            if (f.ID < 1 || f.ID > 36863)
                f.ID = IDProvider.AllocateID();
            else
            {
                IDProvider.AllocateID(f.ID);
            }

            AddChild(f);

            IEnumerable<Form.IDWidgetPair> l = f.GetAllSubWidgets();

            foreach (Form.IDWidgetPair pair in l)
            {
                AddChild(pair._widget);
            }
        }


        internal void AddExternalCommand(IList<byte> data)
        {
            AddCommand(ProtocolFactory.CreateCommand(data));
        }

        /// <summary>
        /// Widgets with ID -1 are ignored. For a form, the name is checked and registered before
        /// the ID check.
        /// </summary>
        public void AddChild(Widget w)
        {
            _logger.Debug("Frontend.AddChild - w.Name=" + w.Name +"; w.ID=" + w.ID.ToString());
            
            if (w.ID == -1)
                return;

            if (w is Form)
            {
                AddFormToDictWithNameAsKey(w as Form);
            }

            AddWidgetToChildDictWithIDAsKey(w);
        }

        private void AddFormToDictWithNameAsKey(Form form)
        {
            if (_formsByName.ContainsKey(form.Name))
            {
                Form otherForm = _formsByName[form.Name];
                String errMsg = "You cannot attach the Widget " + form.ToString() + " because the Widget " + otherForm.ToString() + " with the same Name is already attached.";
                _logger.Fatal("Frontend.AddChild - " + errMsg);
                throw new AttachException(errMsg, form, Device);
            }
            _formsByName.Add(form.Name, form);
        }

        private void AddWidgetToChildDictWithIDAsKey(Widget widget)
        {
            if (_childs.ContainsKey(widget.ID))
            {
                Widget otherWidget = _childs[widget.ID];
                string errMsg = "You cannot attach the Widget " + widget.ToString() + " because the Widget " + otherWidget.ToString() + " with the same ID is already attached.";
                _logger.Fatal("Frontend.AddChild - " + errMsg);
                throw new Exception(errMsg);
            }

            _childs.Add(widget.ID, widget);
        }

        /// <summary>
        /// Removes the widget by ID, and a form also by name; Dictionary.Remove ignores keys that
        /// are not present.
        /// </summary>
        public void RemoveChild(Widget w)
        {
            _logger.Debug("Frontend.RemoveChild - w.Name=" + w.Name + "; w.ID=" + w.ID.ToString() + "; w.Type=" + w.GetType().Name);

            if (w is Form)
                _formsByName.Remove(w.Name);

            _childs.Remove(w.ID);
        }

        /// <summary>
        /// Moves the ID to the end of the deferred list, so a form submitted twice is emitted once,
        /// at its latest position. Example: submitting 7, 3, 7 leaves 3 then 7.
        /// </summary>
        public void SubmitFormCommandsAsLast(int id)
        {
            LinkedListNode<int> node = _lastFormIds.Find(id);

            if (node != null)
                _lastFormIds.Remove(node);

            _lastFormIds.AddLast(id);
        }


        /// <summary>
        /// Returns null rather than throwing for an unknown ID; callers treat null as not attached.
        /// </summary>
        protected Widget this[int ID]
        {
            get
            {
                if (_childs.ContainsKey(ID))
                    return _childs[ID];
                else
                    return null;
            }
        }

        public IDictionary<string, Form> Forms
        {
            get { return _formsByName; }
        }

        /// <summary>
        /// Returns null when no form with that name is attached.
        /// </summary>
        internal Form GetForm(string name)
        {
            if (!_formsByName.ContainsKey(name))
                return null;
            else
                return _formsByName[name];
        }

        /// <summary>
        /// Flushes already queued frontend commands to the device first, so they come before the
        /// path command; the command is opcode 0x02 followed by the path.
        /// </summary>
        public void SetStringTableResourcePath(string path)
        {
            TransferCmdsToOutBuffer();

            List<byte> data = new List<byte>();
            data.Add((byte)0x02); // Set StringTable resource path

            CommandBlock.AddPath(data, path);
            AddCommand(data);
        }


        /// <summary>
        /// Queues the screenshot command, the opcode then the type byte, and transmits the device
        /// immediately instead of waiting for a later flush.
        /// </summary>
        internal void CreateScreenshot(ScreenshotType type)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)0x05);
            CommandBlock.AddByte( (byte)type, data);

            AddCommand(data);
            Device.Transmit();
        }


        /// <summary>
        /// Allocates a fresh ID and builds a form of the given type with an empty name; the form is
        /// not registered as a child here.
        /// </summary>
        internal Widget CreateForm(FormType formType)
        {
            if (IDProvider == null)
                throw new Exception("No IDProvider set.");

            int id = IDProvider.AllocateID();
            return CreateForm(id, "", formType);
        }

        /// <summary>
        /// Gives an existing widget a fresh ID, queues its create command, replaces an empty name
        /// with the widget's type name and attaches it.
        /// </summary>
        internal void CreateForm(Widget f)
        {
            if( IDProvider == null )
                throw new Exception("No IDProvider set.");

            f.IDProvider = IDProvider;
            f.ID = IDProvider.AllocateID();
            CreateFormCommand cmdCreateForm = new CreateFormCommand(f);
            _formCreateCommands.Add(f.ID, cmdCreateForm);

            if (f.Name == "")
                f.Name = f.GetType().Name;

            AddChild(f);
        }

        /// <summary>
        /// Creates a form/popbox in memory whether it be created local or remote
        /// </summary>
        internal Widget CreateForm(int id, string name, FormType type)
        {
            // Always allocate the provided form id. This ensures that
            // the created Forms and Popboxes will get unique ids
            IDProvider.AllocateID(id);

            // Popup yields a PopupForm and every other type yields a plain Form. Both get a
            // pending create command under the given ID, and Dictionary.Add throws if that ID
            // already has one pending.
            Widget formWidget = null;

            //Create a form
            if (type != FormType.Popup)
                formWidget = new Form(this as IFrontend, id, name);
            else
                formWidget = new PopupForm(this as IFrontend, id, name);

            if (formWidget != null)
            {
                // For each Form and PopupForm create a new CreateFormWidget command
                CreateFormCommand cmdCreateForm = new CreateFormCommand(formWidget);
                _formCreateCommands.Add(id, cmdCreateForm);
            }

            formWidget.IDProvider = IDProvider;
            return formWidget;
        }


        /// <summary>
        /// If the form's create command has not been sent yet, it is simply dropped, so neither
        /// create nor destroy reaches the device; otherwise the destroy command is queued as a
        /// fixed block. Either way the form is detached.
        /// </summary>
        internal void DestroyForm(Widget form, ICommand destroyFormCmd)
        {
            if (_formCreateCommands.ContainsKey(form.ID))
                _formCreateCommands.Remove(form.ID);
            else
                _fixedOutCmdBLocks.Add( destroyFormCmd );

            RemoveChild(form);
        }

        /// <summary>
        /// Routes a received block to the widget with the block's ID; unknown IDs are only logged.
        /// Commands queued while decoding are then flushed to the device.
        /// </summary>
        private void DecodeReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            Widget w = this[e.Block.ID];
            if (w != null)
                w.DecodeReceivedCommandBlock(e.Block);
            else
            {
                _logger.Fatal("Frontend.DecodeReceivedCommandBlock - UNKNOWN WIDGET ID " + e.Block.ID.ToString() + " --> not able to decode. cmdBlock=" + e.Block.ToString() );
            }
            TransferCmdsToOutBuffer();
        }


        public ICommandList GetCommands()
        {
            return GetCommands(true);
        }

        /// <summary>
        /// Builds the outgoing list in this order: fixed blocks; service commands from the builder;
        /// one block with ID 0 holding all pending create-form commands; the blocks of every
        /// attached Form and MessageBox not deferred; then deferred widgets in submission order.
        /// The deferred list is always emptied. With clear set, fixed blocks, builder commands and
        /// create commands are also dropped and marked IDs are released. Example: with forms 4 and
        /// 9 attached and 4 deferred, 9's block comes before 4's.
        /// </summary>
        public ICommandList GetCommands(bool clear)
        {
            // add all fixed commands --> this command are already a command block
            ICommandList cmdList = ProtocolFactory.CreateCommandList();

            if (_fixedOutCmdBLocks.Count > 0)
                cmdList.Add(_fixedOutCmdBLocks);

            // add other form control commands (refresh form etc. )
            cmdList.Add(this.Commands.CommandList);

            // add create form commands --> this must be the first commands which are executed
            // after create form commands widget commands should be added - since the send buffer life now overl ONE
            // command list
            if (_formCreateCommands.Count > 0)
            {
                ICommandList createFormList = ProtocolFactory.CreateCommandList();
                createFormList.Add(_formCreateCommands.Values);
                ICommand cmdBlock = HermesCommandBuilder.CreateCMDBlock(ServiceType, 0, createFormList);

                cmdList.Add(cmdBlock);
            }

            // add all form commands (command blocks)

            // first process form commands of all fomrs which are not in last form commands
            // (first commands beeing send)
            IDictionary<int, Widget> childs = _childs;

            // The registry is copied only when something is deferred, so removing deferred IDs
            // leaves _childs intact.
            if (_lastFormIds.Count > 0)
            {
                childs = new Dictionary<int,Widget>(_childs);
                foreach( int id in _lastFormIds)
                  childs.Remove(id);
            }

            foreach (Widget w in childs.Values)
            {
                // Only forms and message boxes contribute blocks in this pass; other registered
                // widgets are skipped.
                if (!(w is Form) && !(w is MessageBox))
                    continue;

                ICommand cmdblock = w.GetCommands(clear);

                if (cmdblock != null)
                    cmdList.Add(cmdblock);
            }


            // then process form commands for last send forms
            // (they will be send last)
            foreach (int id in _lastFormIds)
            {
                // A deferred form removed before this call is skipped.
                Widget w;
                if (!_childs.TryGetValue(id, out w))
                    continue;
                ICommand cmdblock = w.GetCommands(clear);

                if (cmdblock != null)
                    cmdList.Add(cmdblock);
            }

            _lastFormIds.Clear();


            if (clear)
            {
                _fixedOutCmdBLocks.Clear();
                this.Commands.CommandList.Clear();
                _formCreateCommands.Clear();
                if (IDProvider != null)
                    IDProvider.ReleaseMarkedIDs();
            }
            return cmdList;
        }

        /// <summary>
        /// Takes everything pending, clearing it, and stores it as one fixed block so that it leads
        /// the next command list.
        /// </summary>
        internal void GatherFixedOutCommands()
        {
            ICommand cmd = GetCommands(true);

            if (cmd != null)
                _fixedOutCmdBLocks.Add(cmd);
        }

        private void _target_PreSaveCommandBlockst(object sender, EventArgs e)
        {
            TransferCmdsToOutBuffer();
        }

        /// <summary>
        /// Does nothing without a device. Otherwise it takes and clears the pending list and
        /// appends it to the device's command list when it is not empty.
        /// </summary>
        internal void TransferCmdsToOutBuffer()
        {
            if (Device != null)
            {
                ICommandList cmds = GetCommands();

                if (cmds.Count > 0)
                    Device.Commands.CommandList.Add(cmds);
            }
        }

        /// <summary>
        /// Header written before each saved form: this key followed by the version byte.
        /// CheckHeader requires both to match.
        /// </summary>
        private static byte[] FORM_RESSOURCE_KEY = { 0x3A, 0x29, 0xA3, 0xC5 };
        private static byte FORM_RESSOURCE_VERSION = 0x01;

        public static void WriteHeader(System.IO.FileStream writer)
        {
            writer.Write(FORM_RESSOURCE_KEY, 0, FORM_RESSOURCE_KEY.Length);
            writer.WriteByte(FORM_RESSOURCE_VERSION);
        }

        /// <summary>
        /// Returns the offset of the first byte after the header, which is the key length plus one
        /// version byte (5 for the four-byte key). Throws NotSupportedException when the buffer is
        /// too short or either part differs.
        /// </summary>
        private static int CheckHeader(byte[] buff)
        {
            if (buff.Length < FORM_RESSOURCE_KEY.Length + 1)
                throw new NotSupportedException("The specified data package does not have enough bytes!");

            for (int i = 0; i < FORM_RESSOURCE_KEY.Length; i++)
            {
                if (buff[i] != FORM_RESSOURCE_KEY[i])
                    throw new NotSupportedException("The specified data package does not have a valid format. (wrong magic key");
            }

            if (buff[FORM_RESSOURCE_KEY.Length] != FORM_RESSOURCE_VERSION)
                throw new NotSupportedException("The specified data package does not have a valid format. (wrong version)");

            return FORM_RESSOURCE_KEY.Length + 1;
        }

        /// <summary>
        /// A ResourcesImpl supplies its provider directly, and any other resources object is cast
        /// to TempResources. Without resources the provider is null, which the form-loading methods
        /// reject.
        /// </summary>
        IIDProvider IDProvider
        {
            get 
            {
                if (_resources != null)
                {
                    if (_resources is ResourcesImpl)
                        return ((ResourcesImpl)_resources).IDProvider;
                    else
                        return ((ResourcesImpl.TempResources)_resources).IDProvider;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Writes the header, then a block with ID 0 holding the form's create command, then the
        /// form's own command block. That block is read without clearing, so the form's pending
        /// commands are still sent to the device later. The form must be attached under its ID.
        /// </summary>
        public void SaveForm(System.IO.FileStream writer, Form f)
        {
            // Form --> only save form if it is attached to frontend
            if (this[f.ID] == null)
                throw new Exception("The form with ID " + f.ID.ToString() + " is not attached to the current frontend service --> so saving it is not possible.");

            WriteHeader(writer);
            ICommand cmd = HermesCommandBuilder.CreateCMDBlock(ServiceType, 0, f.CreateCmd);

            // Buff save Command
            byte[] data = cmd.RawData;
            writer.Write(data, 0, data.Length);

            data = f.GetCommands(false).RawData;
            writer.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Opens the file read-only, parses it with a temporary device-less frontend over the given
        /// resources, and records the file path on the resulting form.
        /// </summary>
        public static Form LoadFormResource(string formPath, IResources res, ref string parseErrors)
        {
            using (FileStream reader = File.Open(formPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Frontend fes = new Frontend(res);
                Form w = fes.LoadFormResource(reader, ref parseErrors);
                w.RessourcePath = formPath;
                return w;
            }
        }

        /// <summary>
        /// Reads the stream in chunks of up to 0xFFFF bytes until Read returns 0, then parses the
        /// collected bytes.
        /// </summary>
        public Form LoadFormResource(System.IO.FileStream reader, ref string parseErrors)
        {
            if( IDProvider == null )
                throw new Exception("No IDProvider set.");

            List<byte> lData = new List<byte>();
            byte[] data = new byte[0xFFFF];
            int tmpValue = 0;

            do
            {
                tmpValue = reader.Read(data, 0, data.Length);

                for(int i = 0; i < tmpValue; i++)
                    lData.Add(data[i]);

            } while (tmpValue > 0);

            byte[] tmpData = new byte[lData.Count];
            lData.CopyTo(tmpData);
            return LoadFormResource(tmpData, ref parseErrors);
        }





        /// <summary>
        /// Validates the header and parses the command blocks that follow it.
        /// </summary>
        public Form LoadFormResource(byte[] resources, ref string parseErrors)
        {
            if( IDProvider == null )
                throw new Exception("No IDProvider set.");

            int index = CheckHeader(resources);

            return ParseForm(resources, index, ref parseErrors);
        }

        /// <summary>
        /// Parses each block in turn. A ParseWidgetException is appended to parseErrors, with its
        /// inner message, and parsing continues with the next block; other exceptions propagate.
        /// Returns the last form created by a CREATE_FORM command, after SetFromResources has run
        /// on it, or null if there was none.
        /// </summary>
        private Form ParseForm(byte[] data, int index, ref string parseErrors)
        {
            if( IDProvider == null )
                throw new Exception("No IDProvider set.");

            _lastParsedForm = null;
            parseErrors = string.Empty;

            IEnumerable<ICommandBlock> cmdBlocks = CommandBlock.BuildCmdBlocks(data, index);
            foreach (ICommandBlock block in cmdBlocks)
            {
                try
                {
                    ProcessCmdBlock(block);

                    // With temporary resources, IDs marked for release are freed after every
                    // block.
                    if ( _resources is ResourcesImpl.TempResources )
                        ((ResourcesImpl.TempResources)_resources).IDProvider.ReleaseMarkedIDs();
                }
                catch (ParseWidgetException e)
                {
                    parseErrors = parseErrors + e.Message + "\n";
                    if (e.InnerException != null)
                        parseErrors = parseErrors + e.InnerException.Message + "\n";
                }

            }

            if (_lastParsedForm != null)
                _lastParsedForm.SetFromResources();

            return _lastParsedForm;
        }

        internal bool AllowScreenDesignerFix
        {
            get { return _allowScreenDesignerFix; }
            set { _allowScreenDesignerFix = value; }
        }

        /// <summary>
        /// Blocks with ID 0 carry service commands. Any other ID must already be registered here,
        /// or a ParseWidgetException is raised.
        /// </summary>
        private void ProcessCmdBlock(ICommandBlock block)
        {

            if (block.ID == 0)
            {
                // its form control command
                ParseServiceCommands(block.CommandData);
            }
            else
            {
                Widget w = this[block.ID];
               
                if (w != null)
                    w.Parse(block.CommandData, _resources);
                else
                    throw new ParseWidgetException(null, "The ID " + block.ID.ToString() + " is not created at this position.");
            }
        }

        /// <summary>
        /// Reads service commands one after another. CREATE_FORM is followed by a two-byte form ID,
        /// a type byte and a text name, and GetText returns the index just past the name. Example:
        /// for a name taking 6 bytes, the index advances 1 + 2 + 1 + 6 = 10. Any other opcode
        /// throws with its hex value.
        /// </summary>
        private void ParseServiceCommands(DataPackageView data)
        {
            int cmdCount = 0;
            while (cmdCount < data.Count)
            {
                // get command
                HermesFrontendCommand cmd = (HermesFrontendCommand)data[cmdCount++];
                switch (cmd)
                {
                    case HermesFrontendCommand.CREATE_FORM:
                        int formId = CommandBlock.GetUShort(data, cmdCount);
                        cmdCount += 2;

                        byte formType = data[cmdCount++];
                        string name = CommandBlock.GetText(data, cmdCount, out cmdCount);

                        _lastParsedForm = CreateForm(formId, name, (FormType)formType) as Form;
                        break;

                    default:
                        throw new Exception("The command " + data[cmdCount-1].ToString("X2") + " is unknown.");
                }
            }
        }





        #region IWidget Members

        /// <summary>
        /// The frontend is the top of the widget tree, so it has no parent.
        /// </summary>
        IWidgetContainer IWidget.Parent
        {
            get { return null; }
        }

        public void Destroy()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegates compare equal by
        /// target and method. Resources are disposed when they implement IDisposable.
        /// </summary>
        public override void Dispose()
        {
            ((HermesDevice)Device).PreSaveCommandBlocks -= new EventHandler(_target_PreSaveCommandBlockst);

            if( _resources is IDisposable )
                ((IDisposable)_resources).Dispose();

            base.Dispose();
        }

        #endregion




    }//class Frontend
}
