/*
 * Keeps the list of event items attached to an action list and turns it into outgoing commands.
 * Parse adds the postback event when a DO_POSTBACK action is read. GetCommands resends the whole
 * list whenever this object or any item is modified: a reset command comes first, then one
 * add-action command per item. The two command codes come from the constructor, so one class
 * serves several action lists.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    class EventActions
    {
        /// <summary>
        /// Sent alone before the items so the receiver drops its old list before the items are
        /// added again.
        /// </summary>
        private HermesFrontendCommand _resetActionsListCmd;
        private HermesFrontendCommand _addActionCmd;

        private IList<EventItem> _events = new List<EventItem>();
        private bool _isModfied = false;
        internal EventActions(HermesFrontendCommand resetActionsListCmd, HermesFrontendCommand addActionCmd)
        {
            _resetActionsListCmd = resetActionsListCmd;
            _addActionCmd = addActionCmd;
        }

        public IList<EventItem> Events
        {
            get
            {
                return _events;
            }
        }

        public void Clear()
        {
            // Only a list that actually held events counts as changed, so clearing an empty list
            // causes no resend.
            _isModfied = _events.Count > 0;

            _events.Clear();
        }

        public bool Parse(IList<byte> data, int startPos, EventItem postBackEvent, out int endPos)
        {
            bool result = true;
            // The command byte is read five bytes after startPos. On return endPos points one past
            // that byte.
            endPos = startPos + 5;//len(action) = 5 Byte

            try //parse
            {
                HermesFrontendCommand cmd = (HermesFrontendCommand)data[endPos++];
                switch (cmd)
                {
                    case HermesFrontendCommand.DO_POSTBACK:
                        {
                            // A duplicate postback event is ignored and does not mark the list
                            // modified.
                            if (!_events.Contains(postBackEvent))
                            {
                                _events.Add(postBackEvent);
                                _isModfied = true;
                            }
                            result = true;
                            break;
                        }
                    default:
                        {
                            // Any byte other than DO_POSTBACK ends up here, and the catch below
                            // wraps it in a ParseWidgetException.
                            throw new Exception("Unknown command in EventActions: " + data[endPos - 1]);
                        }
                }//end switch
            }//end parse try
            catch (Exception e)
            {
                throw new ParseWidgetException(null, "The command cannot be parsed --> EventActions", e);
            }

            return result;
        }

        public bool IsModified
        {
            get
            {
                // The list counts as modified if its own flag is set or any single item reports a
                // change.
                if (!_isModfied)
                {
                    foreach (EventItem item in Events)
                    {
                        if (item.IsModified)
                            return true;
                    }
                }
                return _isModfied;
            }
            set
            {
                // Setting the flag also resets or sets every item, so clearing it after sending
                // leaves no item pending.
                _isModfied = value;
                foreach (EventItem item in Events)
                {
                    item.IsModified = value;
                }
            }
        }

        public ICommandList GetCommands(bool clear)
        {
            ICommandList cmds = null;
            // Returns null when nothing changed. Otherwise the list is rebuilt from scratch: the
            // reset byte followed by every item.
            if (IsModified)
            {
                cmds = ProtocolFactory.CreateCommandList();
                cmds.Add(ProtocolFactory.CreateCommand(new byte[] { (byte)_resetActionsListCmd }));
                for (int i = 0; i < Events.Count; i++)
                {
                    EventItem item = Events[i];
                    ICommand cmd = item.GetCommands(_addActionCmd);
                    if (cmd != null)
                        cmds.Add(cmd);
                }
            }

            // The flags are cleared on request even when no commands were produced.
            if (clear)
                IsModified = false;

            return cmds;
        }

    }
}
