using System;
using System.Collections.Generic;
using System.Drawing;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /// <summary>
    /// A screen on the device. Its parent is the frontend service; its widgets are created in
    /// OnLoad when it is first shown.
    /// </summary>
    [FormType(FormType.Form)]
    internal class Form : CompositeWidget
    {
        private readonly IHermesDevice _device;
        private bool _loaded;
        private ICommandList _fixedCmdBlocksBeforeLastAdd = ProtocolFactory.CreateCommandList();

        public event EventHandler PostbackComplete;

        /// <summary>
        /// A new form on the device's frontend.
        /// </summary>
        public Form(IHermesDevice device)
            : base(null)
        {
            _device = device;
            Frontend frontend = (Frontend)((GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice)device).Frontend;
            Parent = frontend;
            frontend.CreateForm(this);
        }

        internal Form(IFrontend frontend, int id, string name)
            : base(null, id, name)
        {
            Parent = frontend;
            _device = ((Frontend)frontend).Device;
        }

        public IHermesDevice Device
        {
            get { return _device; }
        }

        internal string RessourcePath { get; set; }

        internal override Size InitialSize
        {
            get { return new Size(MAX_WIDTH_HERMES, MAX_HEIGHT_HERMES); }
        }

        internal override bool GetInitialVisibility()
        {
            return false;
        }

        protected virtual void OnLoad()
        {
        }

        /// <summary>
        /// Builds the form on its first call, then shows it.
        /// </summary>
        public void Show()
        {
            if (!_loaded)
            {
                _loaded = true;
                OnLoad();
            }
            Visible = true;
        }

        /// <summary>
        /// Asks the device to answer once it has handled all commands before; PostbackComplete
        /// follows.
        /// </summary>
        public void DoPostback()
        {
            AddLastAddCommand(new byte[] { (byte)HermesFrontendCommand.DO_POSTBACK });
        }

        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (data.ID != ID)
                return base.DecodeReceivedCommandBlock(data);
            if (data.CommandData[0] == (byte)HermesFrontendCommand.DO_POSTBACK && PostbackComplete != null)
                PostbackComplete(this, EventArgs.Empty);
            return true;
        }

        internal override void AttachToFrontend(Widget w)
        {
            ((Frontend)Parent).AddChild(w);
        }

        internal override void DetachFromFrontend(Widget w)
        {
            ((Frontend)Parent).RemoveChild(w);
        }

        internal void AddToFixedCmdBlocksBeforeLastAdd(ICommandBlock cmdBlock)
        {
            _fixedCmdBlocksBeforeLastAdd.Add(cmdBlock);
        }

        /// <summary>
        /// The form's and its widgets' blocks, then the fixed blocks, then the last commands.
        /// </summary>
        internal override ICommand GetCommands(bool clear)
        {
            ICommandList cmds = ProtocolFactory.CreateCommandList();
            cmds.Add(base.GetCommands(clear));
            cmds.Add((ICommandList)_fixedCmdBlocksBeforeLastAdd);
            if (clear)
                _fixedCmdBlocksBeforeLastAdd.Clear();
            cmds.Add(GetLastCommands(clear));
            return cmds;
        }

        internal class IDWidgetPair
        {
            internal readonly Widget _widget;

            internal IDWidgetPair(Widget widget)
            {
                _widget = widget;
            }
        }

        /// <summary>
        /// All widgets on the form, those in panels too.
        /// </summary>
        internal IEnumerable<IDWidgetPair> GetAllSubWidgets()
        {
            List<IDWidgetPair> pairs = new List<IDWidgetPair>();
            AddSubWidgets(this, pairs);
            return pairs;
        }

        private static void AddSubWidgets(CompositeWidget container, List<IDWidgetPair> pairs)
        {
            foreach (Widget child in container.ChildWidgets)
            {
                pairs.Add(new IDWidgetPair(child));
                if (child is CompositeWidget)
                    AddSubWidgets((CompositeWidget)child, pairs);
            }
        }
    }

    /// <summary>
    /// A container of widgets on a form.
    /// </summary>
    [WidgetType(WidgetType.PANEL)]
    internal class Panel : CompositeWidget
    {
        public Panel(IWidgetContainer parent)
            : base(parent)
        {
        }

        internal Panel(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
        }

        internal override Size InitialSize
        {
            get { return new Size(DefaultWidth, DefaultHeight); }
        }
    }

    /// <summary>
    /// A bar showing a value from 0 to 100.
    /// </summary>
    [WidgetType(WidgetType.PROGRESSBAR)]
    internal class ProgressBar : Widget
    {
        private int _value;

        public ProgressBar(IWidgetContainer parent)
            : base(parent)
        {
        }

        internal ProgressBar(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
        }

        public int Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    AddSetCommand(new byte[] { (byte)HermesFrontendCommand.SET_VALUE, (byte)value });
                }
            }
        }

        internal override Size InitialSize
        {
            get { return new Size(DefaultWidth, DefaultHeight); }
        }
    }
}
