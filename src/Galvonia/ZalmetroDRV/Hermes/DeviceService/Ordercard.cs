using System;

using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Ordercard;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Implements the ordercard reading on a device.
    /// </summary>
    internal class Ordercard
    {
        #region private Classmembers
        private HermesDevice _device = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Internal constructor for the ordercard.
        /// </summary>
        /// <param name="device">The device that reads the ordercard.</param>
        internal Ordercard(HermesDevice device)
        {
            _device = device;
        }
        #endregion

        #region Public Commands

        /// <summary>
        /// Enable the reading of an ordercard.
        /// </summary>
        /// <param name="timeout">Timeout for the read-operation.</param>
        public void Enable(byte timeout)
        {
            // 0 is refused so the timeout stays in 1 to 255, and service command 0x10 then enables
            // reading.
            if (timeout == 0) throw new ArgumentException("The timeout value when enabling the ordercard must be in [1;255]", "timeout");
            var cmdData = new System.Collections.Generic.List<byte>();
            cmdData.Add(0x10);
            cmdData.Add(timeout);
            var params01 = ProtocolFactory.CreateCommand(cmdData);
            this._device.Commands.AddCMDBlock(0, 0, false, params01);
        }

        /// <summary>
        /// Disable the reading of an ordercard.
        /// </summary>
        public void Disable()
        {
            // Service command 0x11 stops a pending order card read.
            var cmdData = new System.Collections.Generic.List<byte>();
            cmdData.Add(0x11);
            var params01 = ProtocolFactory.CreateCommand(cmdData);

            this._device.Commands.AddCMDBlock(0, 0, false, params01);
        }
        #endregion

        #region Public Events
        /// <summary>
        /// This event is fired, when the ordercard has been read
        /// or if a timeout occured.
        /// </summary>
        public event EventHandler<ResultEventArgs> ResultReceived;
        #endregion

        #region Internal Methods
        internal void HandleCommandBlock(ICommandBlock cmdBlock)
        {
            // Byte 1 is the result code. Codes outside the enum throw before any event is raised.
            ResultEventArgs.ReadOrdercardResult result = getOperationResult(cmdBlock);

            // *** Assign order card data **********************************************
            byte[] data = new byte[0];
            if (result == ResultEventArgs.ReadOrdercardResult.DataReady)
            {
                // Byte 2 gives the payload length and the payload starts at byte 3. Results other
                // than DataReady deliver an empty array, not null.
                int lenData = cmdBlock.CommandData[2];
                data = new byte[lenData];
                for (int index = 0; index < lenData; index++)
                    data[index] = cmdBlock.CommandData[index + 3];
            }

            if (ResultReceived != null)
            {
                ResultReceived(this, new ResultEventArgs(result, data));
            }
        }

        /// <summary>
        /// Validates the raw code with Enum.IsDefined, so an unknown device value never reaches
        /// subscribers as an unnamed enum value.
        /// </summary>
        private static ResultEventArgs.ReadOrdercardResult getOperationResult(ICommandBlock cmdBlock)
        {
            int value = cmdBlock.CommandData[1];
            if (Enum.IsDefined(typeof(ResultEventArgs.ReadOrdercardResult), value))
                return (ResultEventArgs.ReadOrdercardResult)value;
            else
                throw new InvalidOperationException(string.Format("Unexpected result of reading ordercard operation: {0}", value));
        }

        /// <summary>
        /// Resets the ordercard
        /// </summary>
        internal void Reset()
        {
            // Only the subscribers are dropped; the device is not told to disable reading.
            ResultReceived = null;
        }
        #endregion
    }
}
