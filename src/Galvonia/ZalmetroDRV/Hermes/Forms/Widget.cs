using System;
using System.Collections.Generic;
using System.Drawing;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.Utils;
using GALVONIA.ZalmetroDRV.Hermes.Resources;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms {
  /// <summary>
  /// The <code>Widget</code> class serves as the base class for all the controls in the UI framework.
  /// <para>
  /// A widget is a UI element that has its position in a Container (e.g. GroupBox,Form).
  /// A Widget is in particular known by its size, its visibility, name (ID) etc.
  /// </para>
  /// </summary>
  internal abstract class Widget : IWidget {
    internal const string INITIAL_STYLE = "Default";
    internal const int MAX_WIDTH_HERMES = 272;
    internal const int MAX_HEIGHT_HERMES = 480;
    internal const int DefaultWidth   = 70;
    internal const int DefaultHeight  = 30;

    private IIDProvider _idProvider = null;

    /// <summary>
    /// The height of the widget.
    /// height ∈ [0 ... 480]
    /// </summary>
    private int _height;
    
    /// <summary>
    /// The width of the widget.
    /// width ∈ [0 ... 272]
    /// </summary>
    private int _width;
    
    /// <summary>
    /// The position of the widget to the top.
    /// It is the y-coordinate of the left upper corner.
    /// top ∈ [0 ... 480]
    /// </summary>
    private int _top;
    
    /// <summary>
    /// The position of the widget to the left.
    /// It is the x-coordinate of the left upper corner.
    /// left ∈ [0 ... 272]
    /// </summary>
    private int _left;
    
    /// <summary>
    /// Internal member that stores the visibility state of the Widget.
    /// </summary>
    internal ObjectChangeMonitor<bool> _visible;

    private bool _enabled;
    private string _style = INITIAL_STYLE;

    internal abstract Size InitialSize { get; }

    internal bool IsResourcesWidget = false;

    /// <summary>
    /// Constructor of the <code>Widget</code> base class.
    /// </summary>
    /// <param name="parent">The <code>IWidgetContainer</code> object which hosts this <code>Widget</code> object.</param>
    internal Widget(IWidgetContainer parent) {
      // This runs before the derived constructor body, so InitialSize and GetInitialVisibility in
      // a subclass must not rely on that subclass's own constructor having run.
      Initialize();
      if (parent != null)
        parent.AddChild(this);   // Every widget has a parent except the form
    }

    internal Widget(IWidgetContainer parent, int id, string name) {
      Initialize();
      _name   = name;
      _parent = parent;
      // An id outside 1..36863 is not stored, so ID stays -1 and AddChild later allocates a fresh
      // one from the IIDProvider. The name is set first, so a non-empty name is kept rather than
      // being replaced by the ID text.
      if (id >= 1 && id <= 36863)
        ID = id;
      // The parent is stored before AddChild, but AddChild sets it again and may throw on a
      // duplicate ID or name after that.
      if (Parent != null)
        Parent.AddChild(this);
    }

    /// <summary>
    /// This sets the fields directly, so no SET_SIZE, SHOW or SET_STYLE command is queued for the
    /// initial state.
    /// </summary>
    private void Initialize() {
      _enabled  = true;
      _visible  = new ObjectChangeMonitor<bool>(GetInitialVisibility());
      _left     = 0;
      _top      = 0;
      Size size = InitialSize;
      _height   = size.Height;
      _width    = size.Width;
      _style    = INITIAL_STYLE;
    }

    /// <summary>
    /// The <code>IIDProvider</code> object throughout which the <code>Widget</code> objects are enabled to create their <code>ID</code> property value.
    /// </summary>
    internal virtual IIDProvider IDProvider {
      // This throws until a container has passed its provider down, so ID allocation only works
      // after the widget has been added to a container.
      get {
        if (_idProvider == null)
          throw new NotSupportedException("No IIDProvider have been specified during the construction of this object.");
        else
          return _idProvider;
      }
      set {
        _idProvider = value;
      }
    }

    internal virtual bool GetInitialVisibility() {
      return true;
    }

    internal virtual void SetFromResources() {
      IsResourcesWidget = true;
    }

    #region Hermes IWidget interface

    private string          _name     = "";
    internal IWidgetContainer  _parent   = null;
    private IHermes _cmdBuilder = new HermesCommandBuilder();

    private object          _tag      = null;

    #region IWidget implementation (some properties of IWidget are implemented here but most are implemented in the derived classes)

    public virtual IWidgetContainer Parent {
      get { return _parent; }
      internal set { _parent = value; }
    }

    /// <summary>
    /// The ID of this widget in the frontend.
    /// This is normally an index number (1..36863) assigned by the <code>IIDProvider</code> when this widget is added to
    /// a widget container.
    /// </summary>
    internal int _ID = -1;
    internal virtual int ID {
      get { return _ID; }
      // If the widget has no name yet, the ID becomes its name, so ID 17 gives the name "17". A
      // later ID change does not rename the widget.
      set {
        _ID = value;
        if (Name == System.String.Empty)
          Name = _ID.ToString();
      }
    }

    /// <summary>
    /// The name of this widget.
    /// Restriction: The .Name of all widgets in a container must be unique.
    /// </summary>
    public string Name {
      get { 
        return _name;
      }
      internal set {
        // The command and the event only run on a real change. NameChanged lets the parent re-key
        // its name lookup, and that re-keying throws if the new name is already used there.
        if (_name != value) {
          string oldName = _name;
          _name          = value;
          if (CreateCmd != null)
            CreateCmd.Name = _name;
          OnNameChanged(oldName);
        }
      }
    }

    internal class NameChangedEventArgs: System.EventArgs {
      public string OldName = System.String.Empty;
      public NameChangedEventArgs(string oldName) {
        OldName = oldName;
      } 
    }
    internal delegate void NameChangedEventHandler(object sender, NameChangedEventArgs e);
    internal event NameChangedEventHandler NameChanged;
    private void OnNameChanged(string oldName) {
      if (NameChanged != null)
        NameChanged(this, new NameChangedEventArgs(oldName));
    }

    public object Tag {
      get { return _tag; }
      set { _tag = value; }
    }

    internal void OnModifiedObject(object sender, object oldVal, object newVal) {
    }

    /// <summary>
    /// The height of the widget.
    /// height ∈ [0 ... 480]
    /// </summary>
    public virtual int Height {
      get { return _height;  }
      set {
        // Height allows 480 itself, while Top below rejects 480.
        if (value > MAX_HEIGHT_HERMES || value < 0)
          throw new ArgumentOutOfRangeException("Height", "The height must be between 0 and " + MAX_HEIGHT_HERMES + ".");
        if (_height != value) {
          _height = value;
          SetSize(Width, Height);
        }
      }
    }

    /// <summary>
    /// The width of the widget.
    /// width ∈ [0 ... 272]
    /// </summary>
    public virtual int Width {
      get { return _width; }
      set {
        if (value > MAX_WIDTH_HERMES || value < 0)
          throw new ArgumentOutOfRangeException("Width", "The width must be between 0 and " + MAX_WIDTH_HERMES + ".");
        if (_width != value) {
          _width = value;
          SetSize(Width, Height);
        }
      }
    }

    /// <summary>
    /// The y-coordinate of position of the widget to its parent by referring to the position of the left upper corner. 
    /// top ∈ [0 ... 480]
    /// </summary>
    public int Top {
      get { return _top; }
      set {
        // The range check uses >=, so Top accepts 0..479 and Left accepts 0..271, one less than
        // the matching size limits.
        if (value >= MAX_HEIGHT_HERMES || value < 0)
          throw new ArgumentOutOfRangeException("Top", "The top coordinate must be between 0 and " + MAX_HEIGHT_HERMES + ".");
        if (_top != value) {
          _top = value;
          SetLocation(Left, Top);
        }
      }
    }

    /// <summary>
    /// The x-coordinate of position of the widget to its parent by referring to the position of the left upper corner.
    /// left ∈ [0 ... 272]
    /// </summary>
    public int Left {
      get { return _left; }
      set {
        if (value >= MAX_WIDTH_HERMES || value < 0)
          throw new ArgumentOutOfRangeException("Left", "The left coordinate must be between 0 and " + MAX_WIDTH_HERMES + ".");
        if (_left != value) {
          _left = value;
          SetLocation(Left, Top);
        }
      }
    }

    /// <summary>
    /// A Boolean-Property that determines whether the widget is visible or not. 
    /// </summary>
    /// <returns>
    /// If the widget is visible <code>true</code>, otherwise <code>false</code>.
    /// </returns>
    /// <remarks>
    /// The default value is <code>true</code>.
    /// You can also make a widget visible or invisible at runtime by modifying the Visible property.
    /// </remarks>
    public virtual bool Visible {
      get { return _visible.Value; }
      set {
        // Pending commands are moved into the fixed blocks before the SHOW block. This keeps
        // earlier changes ahead of the visibility change when everything is sent.
        if (_visible.Value != value) {
          ICommand cmd = GetCommands(true);
          if (cmd != null)
            _fixedOutCmdBLocks.Add(cmd);      // All fixed commands must be sent before commands for hiding this widget
          _fixedOutCmdBLocks.Add(HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, ID, ProtocolFactory.CreateCommand(CreateSetVisibleCmd(value))));
          // The SHOW command is queued before the monitored value changes.
          _visible.Value = value;
        }
      }
    }

    /// <summary>
    /// Set the visibility state of this widget without sending a command to the physical terminal.
    /// This property should only be used when it is known, that the state of the physical widget is the same as in this model.
    /// For instance: When a widget is created from a resources file, we know that the visibility state has been defined as is in the physical widget.
    /// Hence, we don't have to send a command here, but we should make sure that the widget will not send an unwanted command once we modify the visible property.
    /// </summary>
    /// <param name="visible">The new value of the visibility state.</param>
    internal void ForceVisible(bool visible) {
      // The value is changed through ForceValue and no command is queued, so the model is assumed
      // to match the terminal already.
      _visible.ForceValue(visible);
    }

    public bool Enabled {
      get { return _enabled; }
      set {
        if (_enabled != value) {
          _enabled = value;
          SetEnable(_enabled);
        }
      }
    }

    public virtual string Style {
      get { return _style; }
      set {
        if (value != _style) {
          _style = value;
          SetStyle(_style);
        }
      }
    }

    /// <summary>
    /// Removes this widget from the <code>Terminal</code>.
    /// </summary>
    public virtual void Destroy() {
      // Parent is cleared before RemoveChild. RemoveChild only calls Destroy again while Parent is
      // non-null, so this order stops the two from recursing into each other.
      if (Parent != null) {
        IWidgetContainer parent = Parent;
        Parent = null;
        parent.RemoveChild(this);
      }
    }

    internal virtual ICommand BuildDestroyCommand() {
      ICommand cmd = null;
      // A destroy command is built only for a widget that has a create command. A widget without
      // one gets null, and nothing is sent for it.
      if (CreateCmd != null) {
        cmd = ProtocolFactory.CreateCommand(new byte[] { (byte)HermesFrontendCommand.DESTROY });    // This cmd will be sent with the FIXED_OUTPUT_COMMANDS
      }
      return cmd;
    }

    internal virtual bool DecodeReceivedCommandBlock(ICommandBlock data) {
      if (ID == data.ID)
        return true;
      else
        return false;
    }

    #endregion

    #endregion

    #region Hermes-Specific

    internal Dictionary<byte, ICommand> _setCommands    = new Dictionary<byte, ICommand>();
    internal List<ICommand>             _addCommands     = new List<ICommand>();
    internal List<ICommand>             _lastAddCommands = new List<ICommand>();
    internal ICommandList               _fixedOutCmdBLocks = ProtocolFactory.CreateCommandList(); // These are the output command blocks that must not be influenced by the position of the Form's FIXED_OUTPUT_COMMANDS command block

    /// <summary>
    /// Set commands are keyed by their first byte, so a newer command of the same kind replaces the
    /// older one. For example, two size changes before a flush send only the last SET_SIZE.
    /// </summary>
    internal virtual ICommand AddSetCommand(IList<byte> data) {
      byte cmdId = data[0];
      ICommand cmd = ProtocolFactory.CreateCommand(data);
      _setCommands[cmdId] = cmd;
      return cmd;
    }

    ICreateWidgetCommand _createCmd = null;

    internal virtual ICommand AddAddCommand(IList<byte> data) {
      ICommand cmd = ProtocolFactory.CreateCommand(data);
      AddAddCommand(cmd);
      return cmd;
    }

    /// <summary>
    /// Add commands are kept in order and are never merged, unlike set commands.
    /// </summary>
    internal void AddAddCommand(ICommand cmd) {
      _addCommands.Add(cmd);
    }

    internal virtual ICommand AddLastAddCommand(IList<byte> data) {
      ICommand cmd = ProtocolFactory.CreateCommand(data);
      _lastAddCommands.Add(cmd);
      return cmd;
    }

    internal void AddCmdToFormFixedCmdBlocksBeforeLastAdd(ICommand cmd) {
      ICommandList cmds = ProtocolFactory.CreateCommandList();
      cmds.Add(cmd);
      ICommandBlock cmdBlock = new CommandBlock(HermesService.FRONTEND, ID, cmds);
      ParentForm.AddToFixedCmdBlocksBeforeLastAdd(cmdBlock);
    }

    /// <summary>
    /// The returned order is the fixed blocks first, then one block with this widget's set and add
    /// commands. The method returns null when nothing is pending. With clear set to false the
    /// queues are kept, so the same commands come back on the next call.
    /// </summary>
    internal virtual ICommand GetCommands(bool clear) {
      ICommandList set           = GetCommandsInternal(clear);
      ICommandList fixedOutCmdBLs = ProtocolFactory.CreateCommandList();
      if (_fixedOutCmdBLocks.Count > 0) {
        fixedOutCmdBLs.Add(_fixedOutCmdBLocks);
        if (clear)
          _fixedOutCmdBLocks.Clear();
      }
      if (set.Count > 0) {
        fixedOutCmdBLs.Add(HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, ID, set));
      }
      if (fixedOutCmdBLs.Count > 0)
        return fixedOutCmdBLs;
      return null;
    }

    /// <summary>
    /// All set commands come before all add commands, whatever order they were queued in.
    /// </summary>
    internal virtual ICommandList GetCommandsInternal(bool clear) {
      ICommandList cmds = ProtocolFactory.CreateCommandList();
      if (_setCommands.Count > 0) {
        cmds.Add(_setCommands.Values);
        if (clear)
          _setCommands.Clear();
      }
      if (_addCommands.Count > 0) {
        cmds.Add(_addCommands);
        if (clear)
          _addCommands.Clear();
      }
      return cmds;
    }

    /// <summary>
    /// The result holds the "last" add commands in one block for this ID, or null if there are
    /// none.
    /// </summary>
    internal virtual ICommand GetLastCommands(bool clear) {
      ICommandList lastCmds    = ProtocolFactory.CreateCommandList();
      ICommandList lastCmdBLcks = ProtocolFactory.CreateCommandList();
      if (_lastAddCommands.Count > 0) {
        lastCmds.Add(_lastAddCommands);
        if (clear)
          _lastAddCommands.Clear();
      }
      if (lastCmds.Count > 0) {
        lastCmdBLcks.Add(HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, ID, lastCmds));
      }
      if (lastCmdBLcks.Count > 0)
        return lastCmdBLcks;
      return null;
    }

    /// <summary>
    /// The search walks up the Parent chain to the first Form. It is null for a widget that is not
    /// attached below a Form.
    /// </summary>
    internal Form ParentForm {
      get {
        if (this is Form)
          return (Form)this;
        else {
          Form parentsForm = null;
          for (IWidgetContainer parent = Parent; parent != null; parent = parent.Parent) {
            parentsForm = parent as Form;
            if (parentsForm != null) {
              break;
            }
          }
          return parentsForm;
        }
      }
    }

    private void SetEnable(bool enable) {
      byte[] setCmd = new byte[2];
      setCmd[0]     = (byte)HermesFrontendCommand.ENABLE;
      setCmd[1]     = (byte)(enable ? 1 : 0);
      AddSetCommand(setCmd);
    }

    private void SetVisible(bool visible) {
      byte[] setCmd = CreateSetVisibleCmd(visible);
      AddSetCommand(setCmd);
    }

    private static byte[] CreateSetVisibleCmd(bool visible) {
      return new byte[2] { (byte)HermesFrontendCommand.SHOW, (byte)(visible ? 1 : 0) };
    }

    /// <summary>
    /// Width and height are written as two 16-bit values at offsets 1 and 3, giving a 5-byte
    /// command. The property setters already limit both values far below 0xFFFF.
    /// </summary>
    private void SetSize(int width, int height) {
      if (width > 0xFFFF)
        throw new ArgumentOutOfRangeException("width", "width can only be a value from 0 to 0xFFFF");
      if (height > 0xFFFF)
        throw new ArgumentOutOfRangeException("height", "height can only be a value from 0 to 0xFFFF");
      byte[] setCmd = new byte[5];
      setCmd[0]     = (byte)HermesFrontendCommand.SET_SIZE;
      CommandBlock.SetShort((ushort)width, setCmd, 1);
      CommandBlock.SetShort((ushort)height, setCmd, 3);
      AddSetCommand(setCmd);
    }

    private void SetLocation(int left, int top) {
      if (top > 0xFFFF)
        throw new ArgumentOutOfRangeException("width", "width can only be a value from 0 to 0xFFFF");
      if (left > 0xFFFF)
        throw new ArgumentOutOfRangeException("height", "height can only be a value from 0 to 0xFFFF");
      byte[] setCmd = new byte[5];
      setCmd[0]     = (byte)HermesFrontendCommand.SET_LOCATION;
      CommandBlock.SetShort((ushort)left, setCmd, 1);
      CommandBlock.SetShort((ushort)top, setCmd, 3);
      AddSetCommand(setCmd);
    }

    private void SetStyle(string styleName) {
      List<byte> setCmd = new System.Collections.Generic.List<byte>();
      setCmd.Add((byte)HermesFrontendCommand.SET_STYLE);
      CommandBlock.AddText(setCmd, styleName);
      AddSetCommand(setCmd);
    }

    /// <summary>
    /// Each command must consume at least its opcode. An opcode that no override of ParseCommand
    /// recognises stops parsing with a ParseWidgetException naming it in hex.
    /// </summary>
    internal void Parse(DataPackageView data, IResources res) {
      for (int position = 0; position < data.Count; ) {
        int nextPos = 0;
        if (ParseCommand(data, position, out nextPos, res))
          position = nextPos;
        else
          throw new ParseWidgetException(this, "Not able to Parse the Command " + data[position].ToString("x") + " in the Widget with id " + ID.ToString());
      }
    }

    /// <summary>
    /// This returns true and sets endPos after the consumed bytes. For an unknown opcode it returns
    /// false with endPos equal to startPos, so an override can retry at the same position. Parsed
    /// values go through the public setters, so they are range-checked and queue commands again.
    /// </summary>
    internal virtual bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res) {
      endPos = startPos;
      try {
        HermesFrontendCommand cmd = (HermesFrontendCommand)data[endPos++];
        switch (cmd) {
          case HermesFrontendCommand.DESTROY:
            Destroy();
            return true;
          case HermesFrontendCommand.SHOW:
            Visible = ((byte)(data[endPos++])) == 1;
            return true;
          case HermesFrontendCommand.ENABLE:
            Enabled = ((byte)(data[endPos++])) == 1;
            return true;
          case HermesFrontendCommand.SET_SIZE:
            Width   = CommandBlock.GetUShort(data, endPos);
            endPos += 2;
            Height  = CommandBlock.GetUShort(data, endPos);
            endPos += 2;
            return true;
          case HermesFrontendCommand.SET_LOCATION:
            Left    = CommandBlock.GetUShort(data, endPos);
            endPos += 2;
            Top     = CommandBlock.GetUShort(data, endPos);
            endPos += 2;
            return true;
          case HermesFrontendCommand.SET_STYLE:
            Style   = CommandBlock.GetText(data, endPos, out endPos);
            return true;
          default:
            // Not found a correct command so we don't shift further
            endPos--;
            break;
        }
      }
      catch (Exception e) {
        // Range errors from the setters and reads past the end of the data are rethrown wrapped in
        // a general Exception.
        throw new Exception("The command cannot be parsed --> HWidget", e);
      }
      return false;
    }

    internal ICreateWidgetCommand CreateCmd {
      get { return _createCmd;  }
      set { _createCmd = value; }
    }

    internal virtual Size GetClientSize() {
      return new Size(Width, Height);
    }

    /// <summary>
    /// Only the model fields are copied; the visible and enabled state, the create command and the
    /// queued commands are not. Assigning ID may also set the target's name before _name is
    /// overwritten.
    /// </summary>
    internal virtual void CopyTo(Widget target) {
      target.ID     = ID;
      target._name  = Name;
      target._top   = Top;
      target._left  = Left;
      target._width = Width;
      target._height= Height;
      target._style = Style;
      target._tag   = Tag;
    }

    public override string ToString() {
      return base.ToString() + "-ID=" + ID.ToString() + "-Name=" + Name;
    }

    public virtual void BringToFront() {
      SetBringToFront();
    }

    private void SetBringToFront() {
      List<byte> setCmd = new System.Collections.Generic.List<byte>();
      setCmd.Add((byte)HermesFrontendCommand.BRING_TO_FRONT);
      AddSetCommand(setCmd);
    }

    #endregion
  }

  /// <summary>
  /// This is a container that keeps its children both in order and by unique name. It also collects
  /// their commands after its own.
  /// </summary>
  internal abstract class CompositeWidget : Widget, IWidgetContainer {
    
    private List<Widget> _childs = new List<Widget>();
    private IDictionary<string, Widget> _childsPerName = new Dictionary<string, Widget>();

    protected CompositeWidget(IWidgetContainer parent)
      : base(parent) {}

    internal CompositeWidget(IWidgetContainer parent, int id, string name)
      : base (parent, id, name) {}

    internal override void SetFromResources() {
      base.SetFromResources();
      foreach(Widget child in ChildWidgets)
        child.SetFromResources();
    }
    
    /// <summary>
    /// Setting the provider also passes it down to the existing children, so they allocate from the
    /// same ID space.
    /// </summary>
    internal override IIDProvider IDProvider {
      get {
        return base.IDProvider;
      }
      set {
        base.IDProvider = value;
        foreach(Widget child in _childs) {
          child.IDProvider = value;
        }
      }
    }
    
    /// <summary>
    /// Sets or retrieves the visibility state of this widget.
    /// </summary>
    public override bool Visible {
      get { 
        return base.Visible; 
      }
      set { 
        base.Visible = value;
      }
    }

    /// <summary>
    /// The resulting client size. (e.g. ClientSize for a group box)
    /// </summary>
    public Size ClientSize {
      get {
        return GetClientSize();
      }
    }

    /// <summary>
    /// Children are moved to the target and re-parented there, and are removed from this widget's
    /// lists.
    /// </summary>
    internal virtual void CopyTo(CompositeWidget target) {
      base.CopyTo(target);
      foreach(Widget child in _childs) {
        child.Parent = target;
        target._childs.Add(child);
      }
      foreach(KeyValuePair<string, Widget> child in _childsPerName) {
        child.Value.Parent = target;
        target._childsPerName.Add(child.Key, child.Value);
        child.Value.NameChanged -= new NameChangedEventHandler(childWidget_NameChanged);
        child.Value.NameChanged += new NameChangedEventHandler(target.childWidget_NameChanged);
      }
      _childs.Clear();
      _childsPerName.Clear();
    }

    #region Hermes specific

    /// <summary>
    /// The order matters here. The provider must be set before an ID is allocated, and the ID must
    /// be in place before the name check, because assigning an ID can also supply the name. An ID
    /// of -2 skips ID allocation, name registration and attaching, but the create command is still
    /// queued.
    /// </summary>
    public virtual void AddChild(Widget widget) {
      CheckIfChildAlreadyAdded(widget);
      widget.IDProvider = IDProvider;
      if (widget.ID != -2) {
        CheckIdOutOfRangeAndTryAllocatingNewOne(widget);
        CheckIfNameAlreadyUsed(widget);
        _childsPerName.Add(widget.Name, widget);
        widget.NameChanged += new NameChangedEventHandler(childWidget_NameChanged);
      }
      AddCreateWidgetCmd(widget);
      _childs.Add(widget);
      widget.Parent = this;
      if (widget.ID != -2) {
        AttachToFrontend(widget);
      }
    }

    private void CheckIfChildAlreadyAdded(Widget widget) {
      if (_childs.Contains(widget))
        throw new Exception("The widget " + widget.ToString() + " can not be added to the container " + ToString() + " because the widget IS ALREADY A CHILD of this container.");
    }

    /// <summary>
    /// An out-of-range ID gets a new one from the provider. An in-range ID is reserved as it is,
    /// and an exception is thrown if the provider refuses it.
    /// </summary>
    private void CheckIdOutOfRangeAndTryAllocatingNewOne(Widget widget) {
      if (widget.ID < 1 || widget.ID > 36863)
        widget.ID = IDProvider.AllocateID();
      else {
        if (!IDProvider.AllocateID(widget.ID))
          throw new Exception("Not able to attach widget with the predefined ID of " + widget.ID.ToString());
      }
    }

    private void CheckIfNameAlreadyUsed(Widget widget) {
      if (_childsPerName.ContainsKey(widget.Name)) {
        Widget old = _childsPerName[widget.Name];
        string errMsg = "OldWidget.ID=" + old.ID.ToString() + " OldWidget.Type=" + old.ToString() + " - NewWidget.ID=" + widget.ID.ToString() + " NewWidget.Type=" + widget.ToString() + " - Parent.ID=" + ID.ToString() + " Parent.Type=" + ToString();
        throw new Exception("You are not allowed to use 2 widgets in the same container with the same .Name property! " + errMsg);
      }
    }
    private void CheckIfIdUsedByAChildWidget(Widget widget) {
      foreach (Widget childWidget in _childs) {
        if (widget.ID == childWidget.ID) {
          if (widget == childWidget)
            throw new Exception("You are not allowed to add the same widget twice!");
          else
            throw new Exception("You are not allowed to use 2 widgets with the same .ID property!");
        }
      }
    }

    /// <summary>
    /// Removal can start here or from widget.Destroy; either way Destroy runs once before the
    /// cleanup.
    /// </summary>
    public virtual void RemoveChild(Widget widget) {
      if (widget.Parent != null) {  // This if tests are needed because when this method is called by Destroy_On widget.Parent = null
        widget.Destroy();
        return;
      }

      ICommand destroyCmd       = widget.BuildDestroyCommand();
      // If the widget's create command is still waiting in this container's add queue, the
      // terminal has never received it. That pending create is dropped and no DESTROY is sent.
      bool     cmdCrFoundRemoved = CmdCreateFoundInAddCmdsAndRemoved(widget);
      if (destroyCmd != null) {
        if (!cmdCrFoundRemoved) {
          _fixedOutCmdBLocks.Add(HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, widget.ID, destroyCmd));  // All fixed commands must be sent before commands for hiding this widget
        }
      }

      _childs.Remove(widget);
      if (widget.ID != -2) {
        _childsPerName.Remove(widget.Name);
        DetachFromFrontend(widget);
        // The ID goes back to the provider unless the widget came from resources and the frontend
        // does not allow those IDs to be released.
        if (IDProvider != null && (!widget.IsResourcesWidget || Frontend.IdsOfWidgetsFromResourcesMayBeReleased))
          IDProvider.MarkID(widget.ID);
        // The widget is left with ID -1, so adding it again allocates a fresh ID.
        widget.ID = -1;
      }
    }

    private bool CmdCreateFoundInAddCmdsAndRemoved(Widget widget) {
      bool cmdCreateFound = false;
      for (int i = 0; i < _addCommands.Count; i++) {
        ICreateWidgetCommand cmd = _addCommands[i] as ICreateWidgetCommand;
        if (cmd != null) {
          if (cmd.Widget == widget) {
            _addCommands.RemoveAt(i);
            cmdCreateFound = true;
            break;
          }
        }
      }
      return cmdCreateFound;
    }

    internal Widget GetChild(string name) {
      if (!_childsPerName.ContainsKey(name))
        return null;
      else
        return _childsPerName[name];
    }

    internal List<Widget> ChildWidgets {
      get { return _childs; }
    }

    internal virtual void AddCreateWidgetCmd(Widget w) {
      AddAddCommand(new CreateWidgetCommand(w));
    }

    /// <summary>
    /// The widget is passed upward until a Form handles it. If no Form is found above this
    /// container, nothing happens.
    /// </summary>
    internal virtual void AttachToFrontend(Widget w) {
      // send command
      if (Parent is CompositeWidget)
        ((CompositeWidget)Parent).AttachToFrontend(w);
      else {
        IWidgetContainer parent = Parent;
        if (parent != null) {
          while (parent.Parent != null) {
            parent = parent.Parent;
            if (parent is Form) {
              ((Form)parent).AttachToFrontend(w);
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Re-keys the lookup under the new name. Add throws if that name is already taken in this
    /// container.
    /// </summary>
    private void childWidget_NameChanged(object sender, CompositeWidget.NameChangedEventArgs e) {
      _childsPerName.Remove(e.OldName);
      Widget child = (Widget)sender;
      _childsPerName.Add(child.Name, child);
    }

    internal virtual void DetachFromFrontend(Widget w) {
      // send command
      if (Parent is CompositeWidget)
        ((CompositeWidget)Parent).DetachFromFrontend(w);
      else {
        IWidgetContainer parent = Parent;
        if (parent != null) {
          while (parent.Parent != null) {
            parent = parent.Parent;
            if (parent is Form) {
              ((Form)parent).DetachFromFrontend(w);
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// A new enumerator is taken on each pass, because each child's Destroy removes that child from
    /// the list. The loop relies on every child's Destroy removing it; otherwise it would never
    /// end.
    /// </summary>
    public override void Destroy() {
      while (ChildWidgets.Count > 0) {
        List<Widget>.Enumerator enumerator = ChildWidgets.GetEnumerator();
        enumerator.MoveNext();
        enumerator.Current.Destroy();
      }
      base.Destroy();
    }

    internal void child_OnNameChanged(object sender, EventArgs e) {
      Widget child = (Widget)sender;
      if (child.CreateCmd is CreateWidgetCommand) {
        CreateWidgetCommand cmd = (CreateWidgetCommand)child.CreateCmd;
        cmd.Name = child.Name;
      }
    }

    #endregion

    /// <summary>
    /// This widget's own commands come first, then each child's in the order they were added.
    /// Unlike the base version, it returns an empty list rather than null when nothing is pending.
    /// </summary>
    internal override ICommand GetCommands(bool clear) {
      ICommandList cmds = ProtocolFactory.CreateCommandList();
      ICommand cmd = base.GetCommands(clear);
      if (cmd != null)
        cmds.Add(cmd);
      foreach (Widget widget in _childs) {
        cmd = widget.GetCommands(clear);
        if (cmd != null)
          cmds.Add(cmd);
      }
      return cmds;
    }

    internal override ICommand GetLastCommands(bool clear) {
      ICommandList cmds = ProtocolFactory.CreateCommandList();
      ICommand cmd = base.GetLastCommands(clear);
      if (cmd != null)
        cmds.Add(cmd);
      foreach (Widget widget in _childs) {
        cmd = widget.GetLastCommands(clear);
        if (cmd != null)
          cmds.Add(cmd);
      }
      return cmds;
    }

    /// <summary>
    /// CREATE_WIDGET is tried only when the base does not recognise the opcode. Its layout is
    /// opcode, 16-bit ID, one type byte, then text. Any error is swallowed here, so the command is
    /// reported as unrecognised and Parse throws.
    /// </summary>
    internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res) {
      bool success = base.ParseCommand(data, startPos, out endPos, res);
      if (!success) {
        endPos = startPos;
        try {
          HermesFrontendCommand cmd = (HermesFrontendCommand)data[endPos++];
          switch (cmd) {
            case HermesFrontendCommand.CREATE_WIDGET:
              int id = CommandBlock.GetUShort(data, endPos);
              endPos += 2;
              WidgetType type = (WidgetType)data[endPos++];
              string name = CommandBlock.GetText(data, endPos, out endPos);
              CreateChild(id, type, name);
              return true;
            default:
              // Not found a correct command so we don't shift further
              endPos--;
              break;
          }
        } catch (Exception ) { }
      }
      return success;
    }

    /// <summary>
    /// Creates a widget with the type  <code>type</code> and inserts it in this container at it's last position.
    /// </summary>
    /// <param name="type">The type of the widget that has to be inserted.</param>
    /// <param name="id">The id of the widget to be created.</param>
    /// <param name="name">The name of the widget.</param>
    /// <returns>The required <code>Widget</code> object.</returns>
    /// <remarks>The ID of the widget will be referenced by the widget container (if id equals -1)
    /// and will be assigned to the new widget automatically.</remarks>
    internal virtual Widget CreateChild(int id, WidgetType type, string name) {
      return CreateChild(this, id, type, name);
    }

    /// <summary>
    /// An unlisted WidgetType throws NotImplementedException. The constructors used here add the
    /// new widget to its parent as they run.
    /// </summary>
    internal static Widget CreateChild(IWidgetContainer parent, int id, WidgetType type, string name) {
      Widget widget = null;
      switch (type) {
        case WidgetType.BUTTON:
          widget = new Button(parent, id, name);
          break;
        case WidgetType.TEXTBOX:
          widget = new Textbox(parent, id, name);
          break;
        case WidgetType.LABEL:
          widget = new Label(parent, id, name);
          break;
        case WidgetType.PANEL:
          widget = new Panel(parent, id, name);
          break;
        case WidgetType.PROGRESSBAR:
          widget = new ProgressBar(parent, id, name);
          break;
        case WidgetType.PAINT_AND_TOUCH:
          widget = new PaintTouch(parent, id, name);
          break;
        case WidgetType.TOGGLEBUTTON:
          widget = new ToggleButton(parent, id, name);
          break;
        case WidgetType.CHECKBOX:
          widget = new CheckBox(parent, id, name);
          break;
        case WidgetType.FAX:
          widget = new Fax(parent, id, name);
          break;
        default:
          throw new NotImplementedException();
      }
      return widget;
    }

    /// <summary>
    /// The first child whose ID matches, searched recursively, claims the block. The container does
    /// not compare its own ID here.
    /// </summary>
    internal override bool DecodeReceivedCommandBlock(ICommandBlock data) {
      foreach (Widget widget in _childs) {
        if (widget.DecodeReceivedCommandBlock(data))
          return true;
      }
      return false;
    }
  }

}
