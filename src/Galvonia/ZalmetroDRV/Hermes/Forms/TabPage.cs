/*
 * A tab page is a widget container inside a tab widget. Its children are created with commands
 * that carry the page index. Changes to text, icon and width are queued as set commands in the
 * inherited pending list, and each replaces the earlier pending command of the same type. Changing
 * Index moves the page in the tab widget and rewrites the index byte of the matching pending
 * commands.
 */
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.Utils;
using System.Collections.Generic;
namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    internal class TabPage : SimpleContainer
    {
        internal const int DefaultTabWidth = 50;

        private Image _icon;
        private string _text = string.Empty;
        private int _tabWidth = DefaultTabWidth;
        /// <summary>
        /// Stays -1 only until a constructor stores the given index.
        /// </summary>
        private int _tabIndex = -1;

        #region Construction
        internal TabPage(TabWidget parent, int tabIndex)
            : base(parent, parent.IDProvider)
        {
            // Set here so that AddChild can build create commands, which it does through this
            // delegate.
            BuildCreateWidgetCmdDelegate = BuildCreateWidgetCommand_Delegate;
            _tabIndex = tabIndex;
        }

        internal TabPage(TabWidget parent, int index, string text)
            : base(parent, parent.IDProvider)
        {
            BuildCreateWidgetCmdDelegate = BuildCreateWidgetCommand_Delegate;
            _tabIndex = index;
            _text = text;
        }

        internal TabPage(TabWidget parent, int index, string text, Image icon, int tabWidth)
            : base(parent, parent.IDProvider)
        {
            BuildCreateWidgetCmdDelegate = BuildCreateWidgetCommand_Delegate;
            _tabIndex = index;
            _text = text;
            // Icon and width go through their setters and so queue set commands. Text is stored
            // directly in every constructor and queues none.
            Icon = icon;
            TabWidth = tabWidth;
        }

        #endregion Construction

        #region Implementation

        internal int Index
        {
            get
            {
                return _tabIndex;
            }
            set
            {
                // Values above 255 throw, since the index travels as one byte. Moving from 2 to 5
                // tells the parent (2→5), stores 5, then sets byte 1 of each pending create, text,
                // icon and size command to 5.
                if (value != _tabIndex)
                {
                    if (value > System.Byte.MaxValue)
                        throw new System.ArgumentOutOfRangeException("Index of TabPage exceeds maximum");
                    else
                    {
                        // The parent is told before _tabIndex changes, so it still receives the
                        // old index.
                        Parent.ChangeIndexOfTabPage((byte)_tabIndex, (byte)value);
                        _tabIndex = value;
                        // Only commands still pending are patched; commands already collected keep
                        // the old index.
                        ChangeIndexInCommand(HermesFrontendCommand.TABWIDGET_CREATE_WIDGET_IN_TABPAGE, (byte)value);
                        ChangeIndexInCommand(HermesFrontendCommand.TABWIDGET_SET_TABTEXT, (byte)value);
                        ChangeIndexInCommand(HermesFrontendCommand.TABWIDGET_SET_TABICON, (byte)value);
                        ChangeIndexInCommand(HermesFrontendCommand.TABWIDGET_SET_TABSIZE, (byte)value);
                    }
                }
            }
        }

        public TabWidget Parent
        {
            get
            {
                return (TabWidget)base.Parent;
            }
        }

        public System.Drawing.Size ClientSize
        {
            get
            {
                return Parent.ClientAreaSize;
            }
        }

        public virtual string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Drops any pending set-text command first, so only the latest text is sent.
                if (_text != value)
                {
                    _text = value;
                    RemoveCommand(HermesFrontendCommand.TABWIDGET_SET_TABTEXT);
                    IList<byte> cmd = TabWidget.CreateSetTabTextCommand((byte)Index, value);
                    _commands.Add(ProtocolFactory.CreateCommand(cmd));
                }
            }
        }

        public Image Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                if (_icon != value)
                {
                    _icon = value;
                    RemoveCommand(HermesFrontendCommand.TABWIDGET_SET_TABICON);
                    IList<byte> cmd;
                    // A null icon queues a clear-icon command instead of a set command.
                    if (value != null)
                        cmd = TabWidget.CreateSetTabIconCommand((byte)Index, value);
                    else
                        cmd = TabWidget.CreateClearTabIconCommand((byte)Index);

                    _commands.Add(ProtocolFactory.CreateCommand(cmd));
                }
            }
        }

        public virtual int TabWidth
        {
            get
            {
                return _tabWidth;
            }
            set
            {
                if (_tabWidth != value)
                {
                    _tabWidth = value;
                    RemoveCommand(HermesFrontendCommand.TABWIDGET_SET_TABSIZE);
                    // The width is narrowed to a short for the command.
                    IList<byte> cmd = TabWidget.CreateSetTabWidthCommand((byte)Index, (short)value);
                    _commands.Add(ProtocolFactory.CreateCommand(cmd));
                }
            }
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Treats byte 0 as the command code and byte 1 as the page index. It changes every pending
        /// command with that code and assigns the changed array back to RawData.
        /// </summary>
        private void ChangeIndexInCommand(HermesFrontendCommand cmdId, byte newIndex)
        {
            foreach (ICommand c in _commands)
            {
                byte[] cmd = c.RawData;
                if (cmd[0] == (byte)cmdId)
                {
                    cmd[1] = newIndex;
                    c.RawData = cmd;
                }
            }
        }

        /// <summary>
        /// Removes at most the first pending command with that code and stops at once, so
        /// enumeration never continues over the changed list.
        /// </summary>
        private void RemoveCommand(HermesFrontendCommand cmdId)
        {
            foreach (ICommand c in _commands)
            {
                byte[] cmd = c.RawData;
                if (cmd[0] == (byte)cmdId)
                {
                    _commands.Remove(c);
                    break;
                }
            }
        }

        /// <summary>
        /// Captures Index when the command is built; a later index change reaches it through
        /// ChangeIndexInCommand.
        /// </summary>
        ICommand BuildCreateWidgetCommand_Delegate(Widget w)
        {
            return new CreateWidgetInTabPageCommand(Index, w);
        }
        #endregion Helper Functions

        //workaround for Form.Destroy, which relies on the destroy command from the protocol
        //this case is the destroy command of a TabPage
        public override void Destroy()
        {
            // Children are destroyed first, then the page takes itself out of the parent's page
            // list.
            base.Destroy();
            Parent.Pages.Remove(this);
        }

        /// <summary>
        /// Equality compares index, tab width, text (culture-sensitive) and parent; the icon is not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            TabPage page = obj as TabPage;
            return (page != null)
                && (page.Index == Index)
                && (page.TabWidth == TabWidth)
                && (string.Compare(page.Text, Text, System.StringComparison.CurrentCulture) == 0)
                && (page.Parent == Parent);
        }

        /// <summary>
        /// Combines the default object hash with the index and the parent's ID.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Index ^ Parent.ID;
        }
    }
}
