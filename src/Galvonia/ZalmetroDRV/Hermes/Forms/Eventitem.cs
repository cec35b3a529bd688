/*
 * An event item is a command block that belongs to the EVENT_ACTIONS service and also has a
 * target, client or host. A change to the target marks the block modified. GetCommands wraps the
 * raw data in a command: the add-action code first, then the target byte, then the block's raw
 * data.
 */
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    internal class EventItem : CommandBlock
    {
        #region Event Targets

        public enum EventTarget : byte
        {
            Client = 0x00,

            Host = 0x01,
        }

        #endregion

        private ObjectChangeMonitor<EventTarget> _target;

        public EventItem()
            : base()
        {
            _cmdList = ProtocolFactory.CreateCommandList((byte)HermesService.EVENT_ACTIONS);
            // The target starts as Client. Any later change runs OnModified, which sets the
            // block's IsModified flag.
            _target = new ObjectChangeMonitor<EventTarget>(OnModified, EventTarget.Client);
        }

        public EventItem(HermesService service, int id, GALVONIA.ZalmetroDRV.Utils.ICommandList cmds)
        {
            _cmdList = ProtocolFactory.CreateCommandList((byte)HermesService.EVENT_ACTIONS);
            ID = id;
            Service = service;
            // The given commands are appended to this block's own list for the EVENT_ACTIONS
            // service.
            this.Commands.Add(cmds);
            _target = new ObjectChangeMonitor<EventTarget>(OnModified, EventTarget.Client);
        }

        public EventTarget Target
        {
            get
            {
                return _target.Value;
            }
            set
            {
                _target.Value = value;
            }
        }


        void OnModified(object sender, object oldVal, object newVal)
        {
            IsModified = true;
        }

        internal ZalmetroDRV.Utils.ICommand GetCommands(HermesFrontendCommand addActionCmd)
        {
            List<byte> cmdList = new List<byte>(RawDataLength + 1);

            // Resulting byte layout: [addActionCmd, target, raw data...].
            cmdList.Add((byte)addActionCmd);
            cmdList.Add((byte)Target);
            cmdList.AddRange(RawData);

            return ZalmetroDRV.ProtocolLayer.ProtocolFactory.CreateCommand(cmdList);
        }
    }
}
