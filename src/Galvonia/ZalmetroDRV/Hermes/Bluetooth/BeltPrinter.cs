/*
 * Buffers raw printer command bytes and queues them, with the running job's blocks, onto the
 * device command list whenever PreSaveCommandBlocks runs. The nested Commands class packs added
 * printer commands together until adding another would pass 231 bytes. Each finished command is
 * prefixed by the byte 1 and its length. At most one BeltPrinterJob exists at a time, and it is
 * dropped when it raises its closed event. Telegrams for this service's ID are decoded into a job
 * result or a general error code and raised through Result, which the job forwards to its own
 * subscribers.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Devices;
using NLog;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Carries either a job result code or a general error code. The job-result constructor sets
    /// the general code to OMBT_NO_ERROR, and the general-error constructor sets the result code to
    /// NO_RESPONSE, so subscribers can test either field.
    /// </summary>
    class BeltprinterEventArgs : EventArgs
    {
        private readonly BeltPrinterJobResultCode _errorCode;
        public BeltPrinterJobResultCode ErrorCode { get { return _errorCode; } }

        private readonly BeltPrinterGeneralErrorCode _generalErrorCode;
        public BeltPrinterGeneralErrorCode GeneralErrorCode { get { return _generalErrorCode; } }

        internal BeltprinterEventArgs(BeltPrinterJobResultCode errorCode)
        {
            _errorCode = errorCode;
            _generalErrorCode = BeltPrinterGeneralErrorCode.OMBT_NO_ERROR;
        }
        internal BeltprinterEventArgs(BeltPrinterGeneralErrorCode generalErrorCode)
        {
            _errorCode = BeltPrinterJobResultCode.NO_RESPONSE;
            _generalErrorCode = generalErrorCode;
        }        
    }

    /// <summary>
    /// bluetooth client service for direct printer access
    /// </summary>
    class BeltPrinter: BaseBlueToothService, IBeltPrinter, IBTService
    {
        #region private members
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.Hermes.Bluetooth.BeltPrinter");
        /// <summary>
        /// 0xFF - 24 = 231 bytes, the size at which buffered bytes are closed off into a command.
        /// </summary>
        private const int MAX_PRINTER_COMMANDS_LENGTH = 0xFF - 24;
        private const int MAX_NUMBER_TABS = 10;
        private ISol _device = null;
        /// <summary>
        /// Helper class to buffer printer requests till length limit or writefile is reached
        /// </summary>
        private class Commands
        {
            int _subSystemId = 0;
            ICommandList _commandList = ProtocolFactory.CreateCommandList();
            private List<byte> _currentCommand = new List<byte>();
            /// <summary>
            /// Lays out one protocol command as [1, payload length, payload...]. The length is read
            /// before either insert, so three payload bytes a, b, c become [1, 3, a, b, c]. A new
            /// buffer is then started.
            /// </summary>
            private void FinalizeCurrentCommand()
            {
                _currentCommand.Insert(0, (byte) _currentCommand.Count);
                _currentCommand.Insert(0, (byte)1);
                _commandList.Add(ProtocolFactory.CreateCommand(_currentCommand));
                _currentCommand = new List<byte>();
            }
            public bool Empty
            {
                get { return (_commandList.Count == 0) && (_currentCommand.Count == 0); }
            }

            public Commands(int subSystemId)
            {
                _subSystemId = subSystemId;
            }
            /// <summary>
            /// Rejects a single command over 255 bytes, and never splits one. If the buffer holds
            /// 200 bytes and a 40-byte command arrives, 240 &gt; 231, so the 200 bytes are closed
            /// off first and the 40 bytes start the next buffer.
            /// </summary>
            public void AddPrinterCommand(List<byte> printerCommand)
            {
                if (printerCommand.Count > 0xFF)
                    throw new ArgumentException("Printer command exceeds 255 bytes", "printerCommand");
                //if what we have is to long then finalize current command
                if (_currentCommand.Count + printerCommand.Count > MAX_PRINTER_COMMANDS_LENGTH)
                    FinalizeCurrentCommand();
                //add printer command
                _currentCommand.AddRange(printerCommand);
            }
            /// <summary>
            /// Empties only the finished commands. PreSaveCommandBlocks reads CommandList before
            /// calling this, which has already moved any pending bytes into the list.
            /// </summary>
            public void Clear()
            {
                _commandList.Clear();
            }
            public ICommandList CommandList
            {
                get 
                {
                    // Reading this property changes state: it closes off pending bytes, and bytes
                    // added afterwards start a new command.
                    if(_currentCommand.Count > 0)
                        FinalizeCurrentCommand();
                    return _commandList;
                }
            }
        }
        Commands _commands = null;
        #endregion
        

        internal event EventHandler Result;
        BeltPrinterJob _runningJob = null;
        internal BeltPrinter(ISol device, BluetoothService bluetoothService, int subSystemId)
            : base(bluetoothService, subSystemId)
        {
            _commands = new Commands(subSystemId);
            _device = device;
        }
        internal override void ClientTelegramReceived(ICommandBlock commandBlock)
        {
            // Telegrams are dropped once StopUsage has run.
            if (!ThisIsUsable)
                return;
            if (commandBlock.ID == ID)
            {
                // The first byte selects the reply kind. A job result carries its length in byte 1
                // and a two-byte code in bytes 2 and 3, low byte first, so bytes 0x05 and 0x01
                // give 5 + 256 = 261. A general error carries its code in bytes 1 and 2, also low
                // byte first.
                byte[] response = commandBlock.Commands.RawData;
                switch (response[0])
                {
                    case (byte)BeltPrinterResult.BELTPRINTER_GENERAL_ERROR:
                    case (byte)BeltPrinterResult.BELTPRINTER_RESULT:
                        // Result telegrams are neither decoded nor logged unless Result has a
                        // subscriber.
                        if (Result != null)
                        {
                            BeltprinterEventArgs e = null;
                            if (response[0] == (byte)BeltPrinterResult.BELTPRINTER_RESULT)
                            {
                                int length = response[1];
                                if (length < 2)
                                {
                                    _logger.Error("Received bluetooth response containing less than 2 data bytes, excpected 2 byte result code");
                                    return;
                                }
                                BeltPrinterJobResultCode resultCode = (BeltPrinterJobResultCode)(1 * response[2] + 256 * response[3]);
                                e = new BeltprinterEventArgs(resultCode);
                            }
                            else
                            {
                                if (response.Length < 3)
                                {
                                    _logger.Error("Received bluetooth response containing less than 2 data bytes, excpected 2 byte result code");
                                    return;
                                }
                                BeltPrinterGeneralErrorCode generalErrorCode = (BeltPrinterGeneralErrorCode)(1 * response[1] + 256 * response[2]);
                                e = new BeltprinterEventArgs(generalErrorCode);
                            }
                            Result(this, e);
                        }
                        break;
                    default:
                        _logger.Error("Unhandled command " + response[0].ToString("X") + " received for Bluetooth-BeltPrinter");
                        break;
                }
            }
            else
                _logger.Error("BeltPrinter " + ID.ToString() +
                    " received telegram for id " + commandBlock.ID.ToString());
        }


        internal override void PreSaveCommandBlocks()
        {
            // Pushes the running job's blocks into the device queue so they go out with the next
            // save, then the commands added through AddPrinterCommand, one block each as a job's.
            if(_runningJob != null)
            {
                _runningJob.Transmit();
            }
            // Reading CommandList here also flushes bytes still pending in the buffer, so they go
            // out with this save.
            foreach (ICommand cmd in _commands.CommandList)
            {
                ICommandList list = new CommandListImpl();
                list.Add(cmd);
                _device.Commands.CommandList.Add(new CommandBlock(HermesService.BLUETOOTH, ID, list));
            }
            // Clearing after the loop keeps the next save from sending the same commands again.
            _commands.Clear();
        }
        internal void AddPrinterCommand(List<byte> printerCommand)
        {
            _commands.AddPrinterCommand(printerCommand);
        }
        BTServiceType IBTService.BTServiceType
        {
            get { return BTServiceType.BELTPRINTER; }
        }

        #region IBeltPrinter
        public IBeltPrinterMacro CreateBeltPrinterMacro()
        {
            // Macros are independent of the running job and carry no creation limit; each gets its
            // own command buffer tagged with this ID.
            return new BeltPrinterMacro(_device) { Commands = new BeltPrinterMacroCommands(ID) };
        }
        public IBeltPrinterJob CreateBeltPrinterJob()
        {
            // Only one job may be open. A second call throws until the current job closes, which
            // runs mc_JobClosedEventHandler and clears _runningJob.
            if (_runningJob != null)
                throw new InvalidOperationException("Job may only be created once");
            _runningJob = new BeltPrinterJob(this, _device, this);
            _runningJob.JobClosedEventHandler += new EventHandler(mc_JobClosedEventHandler);
            _runningJob.Commands = new BeltPrinterCommands(ID);
            ((BeltPrinterCommands)_runningJob.Commands).ClearBuffer();
            return _runningJob;
        }
        #endregion IBeltPrinter
        /// <summary>
        /// Unsubscribing with a new delegate works because delegates to the same method on the same
        /// instance compare equal. Dropping _runningJob lets a new job be created and stops
        /// PreSaveCommandBlocks from transmitting the closed one.
        /// </summary>
        private void mc_JobClosedEventHandler(object sender, EventArgs e)
        {
            _runningJob.JobClosedEventHandler -= new EventHandler(mc_JobClosedEventHandler);
            _runningJob = null;
        }
    }
}
