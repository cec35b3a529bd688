/*
 * Drives the device's magnetic stripe reader over subsystem 2. ReadMSR queues command 0xA1 with a
 * timeout and marks a read as pending. The device answers with one or more 0xA2 data packages,
 * which are joined in _msrData, or with 0xA3 on failure. Either way the pending flag is cleared
 * and PlainReadMSRFinished is raised: with the joined bytes, which PlainReadMSRFinishedEventArgs
 * splits into three length-prefixed tracks, or with null data. CancelReadMSR only sends 0xA4, and
 * its outcome arrives through the same handler.
 */
using System;
using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Implements the handling for the Magnetic Stripe Reader of the device.
    /// </summary>
    internal class PlainMSR : IPlainMSR
    {
        #region private Enums
        /// <summary>
        /// The values match the bits tested in an 0xA2 block's package-type byte: 0x01 starts a new
        /// buffer, 0x02 ends the read, and 0x03 is a read that fits in one package.
        /// </summary>
        private enum MSRDataPackage : byte
        {
            NONE = 0x00,
            FIRST = 0x01,
            LAST = 0x02,
            BOTH = 0x03
        }
        #endregion
        #region private classmembers
        private readonly IHermesDevice _device;

        /// <summary>
        /// ReadMSR sets this and Reset clears it. While it is set, a second ReadMSR throws; while
        /// it is clear, an incoming 0xA2 block throws.
        /// </summary>
        private bool _readIsPending = false;
        /// <summary>
        /// Collects payload bytes across packages; a new list is created whenever a package carries
        /// the FIRST bit.
        /// </summary>
        private List<byte> _msrData;
        #endregion private classmembers

        #region internal constructor
        internal PlainMSR(IHermesDevice device)
        {
            this._device = device;
        }
        #endregion internal constructor

        #region private methods
        private void ReadMSRFailed(PlainReadMSRResult result)
        {
            this.Reset();

            if (PlainReadMSRFinished != null)
                PlainReadMSRFinished(this._device, new PlainReadMSRFinishedEventArgs(result, null));
        }
        #endregion private methods

        #region public methods
        /// <summary>
        /// Cancel an ongoing read operation.
        /// </summary>
        public void CancelReadMSR()
        {
            byte[] cmd = new byte[1];
            cmd[0] = 0xA4;
            // Sent whether or not a read is pending; the flag stays as it is until a device reply
            // or Reset clears it.
            this._device.Commands.AddCMDBlock(0, 2, false, ProtocolFactory.CreateCommand(cmd));
        }

        /// <summary>
        /// Start to read an msr-card.
        /// </summary>
        /// <param name="timeout">Timeout in Seconds.</param>
        public void ReadMSR(byte timeout)
        {
            if (_readIsPending)
                throw new InvalidOperationException("A Read-MSR operation is in progress - cannot start a second one!");

            byte[] cmd = new byte[2];

            cmd[0] = 0xA1;
            cmd[1] = timeout;

            this._device.Commands.AddCMDBlock(0, 2, false, ProtocolFactory.CreateCommand(cmd));

            // Set only after queueing, so if AddCMDBlock throws, no read is left marked as
            // pending.
            _readIsPending = true;
        }
        #endregion public methods

        #region public events
        /// <summary>
        /// Fired, when the read-operation has been finished.
        /// </summary>
        public event PlainReadMSRFinishedEventHandler PlainReadMSRFinished;
        #endregion public events

        #region internal methods
        /// <summary>
        /// Handle a received subsystem command.
        /// </summary>
        /// <param name="commandData">Reference to the raw data.</param>
        internal void HandleSubsystemCommand(IList<byte> commandData)
        {
            byte cmd = commandData[0];

            switch (cmd)
            {
                case 0xA2:
                    // find out following packet-type
                    if (!_readIsPending)
                    {
                        this.Reset();
                        throw new InvalidOperationException("Did not expect Read Data now!");
                    }

                    // continue to put the content together
                    byte pkgType = commandData[1];

                    // Example: [0xA2, 0x03, 0x02, 0x41, 0x42] has the FIRST bit, so a fresh list
                    // is started. The loop then copies commandData[2] = 2 bytes from index 3, and
                    // the LAST bit below ends the read at once.
                    if ((pkgType & 0x01) != 0)        // FIRST
                        this._msrData = new List<byte>();

                    // get the data sent
                    for (int tmpI = 3; tmpI < commandData[2] + 3; ++tmpI)
                        this._msrData.Add(commandData[tmpI]);

                    if ((pkgType & 0x02) != 0)        // LAST
                    {
                        // Cleared before the event is raised, so a handler can start the next
                        // ReadMSR without hitting the pending check.
                        this.Reset();

                        if (this.PlainReadMSRFinished != null)
                        {
                            this.PlainReadMSRFinished(this._device,
                                new PlainReadMSRFinishedEventArgs(
                                    PlainReadMSRResult.Successfull,
                                    this._msrData.ToArray()));
                        }
                    }
                    break;

                case 0xA3:
                    // read failed, probably an aborted operation
                    this.Reset();

                    // The status byte at index 1 becomes the reported result, and ReadMSRFailed
                    // passes null data, so all three tracks stay null.
                    this.ReadMSRFailed((PlainReadMSRResult)commandData[1]);
                    break;
            }
        }


        internal void Reset()
        {
            this._readIsPending = false;
        }
        #endregion internal methods
    }
}
