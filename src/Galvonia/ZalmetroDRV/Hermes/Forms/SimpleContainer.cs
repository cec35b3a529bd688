/*
 * Shared child-widget bookkeeping for forms and tab pages. It keeps the children in order, a name
 * index and a list of pending commands for the frontend. AddChild gives a child an ID from the
 * shared provider and queues its create command through a delegate the owner must set first. It
 * then attaches the child through the enclosing form. RemoveChild reverses these steps and may
 * queue a destroy block. GetCommands collects the pending output for this container and then,
 * recursively, for each child.
 */
using GALVONIA.ZalmetroDRV.Utils;
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using System.Collections;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    // Helper class to reuse code for forms and tab pages (both are like a container for widgets)
    class SimpleContainer : IWidgetContainer
    {
        #region Fields

        // the commands we are holding
        internal ICommandList _commands = ProtocolFactory.CreateCommandList();
        /// <summary>
        /// Insertion order of children, which decides the order their commands are collected in.
        /// </summary>
        private List<Widget> _childs = new List<Widget>();
        /// <summary>
        /// Name lookup kept in step with the list by AddChild, RemoveChild and w_NameChanged; names
        /// must be unique within one container.
        /// </summary>
        private IDictionary<string, Widget> _childsPerName = new Dictionary<string, Widget>();
        private object _tag = null;
        /// <summary>
        /// Must be set before the first AddChild, which calls it without a null check.
        /// </summary>
        private BuildCreateWidgetCommand _createWidgetCmdBuilder;
        private IIDProvider _idProvider;
        private IWidgetContainer _parent;

        internal delegate ICommand BuildCreateWidgetCommand(Widget w);

        internal void SetFromResources()
        {
            foreach (Widget w in ChildWidgets)
                w.SetFromResources();
        }

        /// <summary>
        /// Destroy blocks queued by RemoveChild; GetCommands emits them before any other command.
        /// </summary>
        private ICommandList _fixedOutCmdBLocks = ProtocolFactory.CreateCommandList();

        #endregion Fields

        internal BuildCreateWidgetCommand BuildCreateWidgetCmdDelegate
        {
            get { return _createWidgetCmdBuilder; }
            set { _createWidgetCmdBuilder = value; }
        }

        #region Access

        /// <summary>
        /// Returns null when no child has that name, rather than throwing.
        /// </summary>
        internal Widget GetChild(string name)
        {
            if (!_childsPerName.ContainsKey(name))
                return null;
            return _childsPerName[name];
        }

        #endregion Access

        #region Construction

        internal SimpleContainer(IWidgetContainer parent, IIDProvider idProvider)
        {
            _idProvider = idProvider;
            this._parent = parent;
        }

        #endregion Construction

        #region Container Widget Management

        internal List<Widget> ChildWidgets
        {
            get { return _childs; }
        }

        internal IIDProvider IDProvider
        {
            get { return _idProvider; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Adding the same widget twice throws. A child whose ID lies outside 1..36863, such as 0,
        /// gets a freshly allocated ID. An ID inside that range, such as 500, is reserved as it is,
        /// and if the provider refuses it, an exception is thrown.
        /// </summary>
        public virtual void AddChild(Widget w)
        {
            if (_childs.Contains(w))
                throw new Exception("The widget " + w.ToString() + " can not be added to the container " + this.ToString() + " because the widget IS ALREADY A CHILD of this container.");

            w.IDProvider = IDProvider;

            // ID is determined by the container of a widget
            if (w.ID < 1 || w.ID > 36863)
                w.ID = IDProvider.AllocateID();
            else
            {
                if (!IDProvider.AllocateID(w.ID))
                    throw new Exception("Not able to attach widget with the predefined ID of " + w.ID);
            }
            // The name clash is checked only after the ID has been assigned.
            if (_childsPerName.ContainsKey(w.Name))
            {
                // a widget of this name already exists
                Widget oldWidget = _childsPerName[w.Name];
                string description = "OldWidget.ID=" + oldWidget.ID + " OldWidget.Type=" + oldWidget.ToString()
                    + " - NewWidget.ID=" + w.ID + " NewWidget.Type=" + w.ToString() + " - Parent.ID=" + ((Widget)Parent).ID + " Parent.Type=" + this.ToString();
                throw new Exception("You are not allowed to use 2 widgets in the same container with the same .Name property! " + description);
            }
            _childsPerName.Add(w.Name, w);
            w.NameChanged += w_NameChanged;
            // The create command is queued before the widget joins the child list and gets its
            // parent.
            _commands.Add(_createWidgetCmdBuilder(w));

            _childs.Add(w);
            w.Parent = this;
            // Must follow the Parent assignment, because GetForm starts its climb from w.Parent.
            GetForm(w).AttachToFrontend(w);
        }

        /// <summary>
        /// Starts at the widget's container and climbs. It returns the first ancestor above that
        /// container that is a Form, and null if the top is reached without one. The starting
        /// container itself is not tested.
        /// </summary>
        internal static Form GetForm(IWidget w)
        {
            IWidgetContainer parent = w.Parent;
            if (parent != null)
            {
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                    if (parent is Form)
                        return (Form)parent;
                }
            }
            return null;
        }

        internal static Frontend GetFrontend(IWidget w)
        {
            IWidgetContainer parent = w.Parent;
            if (parent != null)
            {
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                    if (parent is Frontend)
                        return (Frontend)parent;
                }
            }
            return null;
        }

        /// <summary>
        /// Re-keys the name index. Dictionary.Add throws if another child already uses the new
        /// name.
        /// </summary>
        private void w_NameChanged(object sender, Widget.NameChangedEventArgs e)
        {
            _childsPerName.Remove(e.OldName);
            Widget w = (Widget)sender;
            _childsPerName.Add(w.Name, w);
        }

        /// <summary>
        /// A negative ID marks a widget that has already been removed, so a second call stops
        /// early. It first looks for the widget's create command still pending in _commands. If one
        /// is found, it is dropped and no destroy block is queued. If none is found, the widget's
        /// destroy command is queued as a fixed block addressed to its own ID. The widget's ID is
        /// then released unless it came from resources and the frontend forbids releasing such IDs.
        /// </summary>
        public virtual void RemoveChild(Widget widget)
        {
            // remove children first
            if (widget.Parent != null)
                widget.Destroy();

            if (widget.ID < 0)
                return;

            ICommand cmdSelfDestroyed = widget.BuildDestroyCommand();

            // remove the widget from the container:
            // check if we still need to create the widget or if it already exists in frontend
            bool creationAlreadySend = false;
            // Index loop because the list is changed inside it; the break right after RemoveAt
            // keeps the index valid.
            for (int i = 0; i < _commands.Count; i++) // DO NOT use foreach here! (Runtime exception due to changing containers)
            {
                ICreateWidgetCommand createCmd = _commands[i] as ICreateWidgetCommand;
                if (createCmd != null)
                {
                    if (createCmd.Widget == widget) // found create command for the widget?
                    {
                        // remove create widget command from list of commands to be sent to the frontend
                        _commands.RemoveAt(i);
                        creationAlreadySend = true;
                        break;
                    }
                }
            }

            if (cmdSelfDestroyed != null)
            {
                if (!creationAlreadySend) // widget has never been sent to the frontend
                {
                    // send last message of the widget as fixed command block
                    _fixedOutCmdBLocks.Add(HermesCommandBuilder.CreateCMDBlock(Hermes.Commands.HermesService.FRONTEND, widget.ID, cmdSelfDestroyed));

                }
            }

            _childs.Remove(widget);
            _childsPerName.Remove(widget.Name);

            // When the parent is not itself a Form, the form is searched for from this container
            // upward.
            Form form = (Parent as Form) ?? GetForm(this);
            if (form != null)
                form.DetachFromFrontend(widget);

            if (IDProvider != null && (!widget.IsResourcesWidget || Frontend.IdsOfWidgetsFromResourcesMayBeReleased))
                // it is not allowed to relase the id of a widget created from resources
                IDProvider.MarkID(widget.ID);
            // Setting -1 makes a repeated RemoveChild return at the ID check.
            widget.ID = -1;
        }


        /// <summary>
        /// The parent is fixed at construction; assigning it throws NotSupportedException.
        /// </summary>
        public IWidgetContainer Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
       

        #endregion Container Widget Management

        #region DataExchange

        /// <summary>
        /// Output order is fixed blocks first, then this container's pending commands wrapped in
        /// one block, then each child's commands in child order. With clear=false the same commands
        /// are returned again on the next call.
        /// </summary>
        internal ICommand GetCommands(bool clear)
        {
            ICommandList l = ProtocolFactory.CreateCommandList();

            if (_fixedOutCmdBLocks.Count > 0)
            {
                l.Add(_fixedOutCmdBLocks);
                if (clear)
                    _fixedOutCmdBLocks.Clear();
            }

            if (_commands.Count > 0)
            {

                ICommandList widgetCmds = ProtocolFactory.CreateCommandList();
                widgetCmds.Add(_commands);
                // The block is addressed to the parent's ID, so the parent must be a Widget or the
                // cast throws.
                l.Add(HermesCommandBuilder.CreateCMDBlock(Hermes.Commands.HermesService.FRONTEND, ((Widget)Parent).ID, widgetCmds));
                if (clear)
                    _commands.Clear();
            }

            foreach (Widget w in _childs)
            {
                ICommand wCmd = w.GetCommands(clear);
                if (wCmd != null)
                    l.Add(wCmd);
            }
            return l;
        }

        /// <summary>
        /// Only children contribute here; this container's own lists are not read.
        /// </summary>
        internal ICommand GetLastCommands(bool clear)
        {
            ICommandList l = ProtocolFactory.CreateCommandList();

            foreach (Widget w in _childs)
            {
                ICommand wCmd = w.GetLastCommands(clear);
                if (wCmd != null)
                    l.Add(wCmd);
            }
            return l;
        }

        /// <summary>
        /// Walks from the end so that a child's Destroy removing entries from this list skips no
        /// remaining child.
        /// </summary>
        public virtual void Destroy()
        {
            for (int i = ChildWidgets.Count - 1; i > -1; i--)
                ChildWidgets[i].Destroy();
        }
        #endregion DataExchange
    }
}
