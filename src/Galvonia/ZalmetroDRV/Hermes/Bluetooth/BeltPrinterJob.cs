/*
 * Represents one belt printer job. It collects command blocks through its BeltPrinterCommands,
 * hands them to the device queue when the owning BeltPrinter calls Transmit, and relays the
 * printer's Result events to its own Completed subscribers. Closing the job closes its commands,
 * tells the printer to drop it, and detaches from Result.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    class BeltPrinterJob : IBeltPrinterJob
    {
        IHermesDevice _device;
        BeltPrinterCommands _commands;
        protected BeltPrinter _printer;
        /// <summary>
        /// The handler for printer jobs is created by BeltPrinter!!! Do not use "new" here!!!
        /// </summary>
        /// <param name="printer"></param>
        internal BeltPrinterJob(BeltPrinter printer, IHermesDevice device, IBTService btService)
        {
            _printer = printer;
            _device = device;
            _printer.Result += new EventHandler(_printer_Result);
        }

        /// <summary>
        /// The cast holds because BeltPrinter raises Result only with BeltprinterEventArgs.
        /// </summary>
        void _printer_Result(object sender, EventArgs e)
        {
            if(resultCompletedHandler != null)
                resultCompletedHandler(this, (BeltprinterEventArgs)e);
        }
        internal event EventHandler JobClosedEventHandler;
        /// <summary>
        /// The closed event runs before the Result subscription is removed, so the printer drops
        /// this job first. Removal uses an equal delegate, since both point at the same method on
        /// this instance.
        /// </summary>
        internal void OnJobClose()
        {
            ((BeltPrinterCommands)Commands).Close();
            //Let the Btservice know the have to remove us from the running tasks.
            if (JobClosedEventHandler != null)
            {
                JobClosedEventHandler.Invoke(this, new EventArgs());
            }
            _printer.Result -= new EventHandler(_printer_Result);
        }
            
        public void Close()
        {
            OnJobClose();
        }

        #region IPrinterJob Members

        public IBeltPrinterCommands Commands
        {
            get
            {
                return _commands;
            }
            internal set
            {
                _commands = (BeltPrinterCommands)value;
            }
        }
        private EventHandler<BeltprinterEventArgs> resultCompletedHandler;
        public event EventHandler<BeltprinterEventArgs> Completed
        {
            add { resultCompletedHandler += value; }
            remove { resultCompletedHandler -= value; }
        }

        /// <summary>
        /// Blocks are cleared after copying so a later save does not queue them twice.
        /// </summary>
        internal void Transmit()
        {
            foreach (GALVONIA.ZalmetroDRV.Hermes.Commands.CommandBlock cmdBlock in 
                _commands.CommandBlocks)
            {
                _device.Commands.CommandList.Add(cmdBlock);
            }
            _commands.CommandBlocks.Clear();
        }
        #endregion
    }
}
