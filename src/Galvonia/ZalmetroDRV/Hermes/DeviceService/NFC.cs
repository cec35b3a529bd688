using System;
using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Defines an NFC card read by its ISO-normation, and its UID.
    /// </summary>
    internal struct NFCTag
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:NFCTag"/> class.
        /// </summary>
        /// <param name="isoNorm">The ISO norm.</param>
        /// <param name="uid">The unique identifier.</param>
        public NFCTag(NFCISONorm isoNorm, byte[] uid)
        {
            // The UID array is stored by reference and not copied.
            ISONorm = isoNorm;
            UID = uid;
        }
        /// <summary>
        /// ISONorm property of the card.
        /// </summary>
        public NFCISONorm ISONorm;

        /// <summary>
        /// UID property of the card.
        /// </summary>
        public byte[] UID;
    }


    /// <summary>
    /// Implements the handling for the NFC-reader of the device.
    /// </summary>
    internal class NFC : INFC
    {
        #region private Enums
        /// <summary>
        /// These are the bit flags of the packet-type byte. BOTH means a single packet is both the
        /// first and the last.
        /// </summary>
        private enum NFCDataPackage : byte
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
        /// Only one read may be in flight at a time. The flag is set by ReadUID and cleared by
        /// Reset when the result arrives.
        /// </summary>
        private bool _readIsPending = false;

        private List<byte> _sentData;
        #endregion private classmembers

        internal NFC(IHermesDevice device)
        {
            this._device = device;
        }

        #region private methods
        /// <summary>
        /// Parse the sent uid data from the device.
        /// </summary>
        /// <returns>Array of NFCTag that have the detected isoNorms.</returns>
        private NFCTag[] GetNFCTagsFromSentData()
        {
            // Payload layout: a tag count, then for each tag an ISO norm byte, a UID length byte
            // and the UID. Example: 01 02 04 AA BB CC DD gives one tag with norm 2 and a 4-byte
            // UID.
            List<NFCTag> preList = new List<NFCTag>();

            try
            {
                int tmpIndex = 0;
                int tagListLength = _sentData[tmpIndex++];          // first byte is count of NFCTag objects
                for (int currTagListIndex = 0; currTagListIndex < tagListLength; ++currTagListIndex)
                {
                    NFCISONorm isoNorm = (NFCISONorm)_sentData[tmpIndex++];
                    int uidLen = _sentData[tmpIndex++];
                    byte[] uid = new byte[uidLen];
                    _sentData.CopyTo(tmpIndex, uid, 0, uidLen);
                    tmpIndex += uidLen;

                    preList.Add(new NFCTag(isoNorm, uid));
                }

            }
            catch (Exception)
            {
                // Any short or malformed payload, such as an index past the end, becomes this
                // single exception type.
                throw new InvalidOperationException("Could not parse the NFC tag data from the device!");
            }


            return preList.ToArray();
        }
        #endregion private methods

        #region public methods
        /// <summary>
        /// Cancel the read-operation that has been started with ReadUID.
        /// </summary>
        public void CancelReadUID()
        {
            // A cancel is sent only while a read is pending. The pending flag clears only when the
            // device answers.
            if (_readIsPending)
            {
                byte[] cmd = new byte[1];
                cmd[0] = 0xB1;
                this._device.Commands.AddCMDBlock(0, 3, false, ProtocolFactory.CreateCommand(cmd));
            }
        }

        /// <summary>
        /// Start to read the UID of the card.
        /// </summary>
        /// <param name="timeout">Timeout in Seconds.</param>
        public void ReadUID(byte timeout)
        {
            if (_readIsPending)
                throw new InvalidOperationException("A Read-UID operation is in progress - cannot start a second one!");

            // A timeout of 0 is rejected, so the valid range is 1 to 255 seconds.
            if (timeout == 0)
                throw new ArgumentException("Timeout 0 is not allowed!", "timeout");

            byte[] cmd = new byte[2];

            cmd[0] = 0xB0;
            cmd[1] = timeout;

            this._device.Commands.AddCMDBlock(0, 3, false, ProtocolFactory.CreateCommand(cmd));
            // The flag is set after queueing, so if queueing throws, no read is marked as pending.
            this._readIsPending = true;
        }
        #endregion public methods

        #region public events
        /// <summary>
        /// Fired, when the read-operation has been finished.
        /// </summary>
        public event NFCReadUIDFinishedEventHandler ReadUIDFinished;
        #endregion public events

        #region internal methods
        /// <summary>
        /// Handle a received subsystem command.
        /// </summary>
        /// <param name="commandData">Reference to the raw data.</param>
        internal void HandleSubsystemCommand(IList<byte> commandData)
        {
            byte cmd = commandData[0];

            // Only result messages (0xB1) are handled here; every other NFC command is ignored.
            if (cmd != 0xB1)
                return;

            // find out following packet-type
            if (!_readIsPending)
            {
                this.Reset();
                throw new InvalidOperationException("Did not expect Read Result now!");
            }

            // Successful packets use this layout: result, packet type, payload length, then the
            // payload starting at index 4.
            ReadNFCResult eventResult = (ReadNFCResult)commandData[1];

            if (eventResult == ReadNFCResult.Successfull)
            {
                // continue to put the content together
                byte pkgType = commandData[2];

                // A FIRST packet starts a new buffer. A continuation packet that arrives without a
                // FIRST before it reaches a null buffer.
                if ((pkgType & 0x01) != 0)         // FIRST
                    this._sentData = new List<byte>();

                // get the data sent
                for (int tmpI = 4; tmpI < commandData[3] + 4; ++tmpI)
                    this._sentData.Add(commandData[tmpI]);

                if ((pkgType & 0x02) != 0)         // LAST
                {
                    // Pending is cleared before the handlers run, so a handler can start a new
                    // ReadUID right away.
                    this.Reset();

                    if (this.ReadUIDFinished != null)
                    {
                        // The tags are only parsed when someone is subscribed, so a malformed
                        // payload throws only in that case.
                        NFCTag[] tagList = GetNFCTagsFromSentData();
                        this.ReadUIDFinished(this._device, new NFCReadUIDFinishedEventArgs(eventResult, tagList));
                    }
                }
            }
            else
            {
                // read failed, prohably an aborted operation
                this.Reset();

                // On failure the Tags property is null.
                if (this.ReadUIDFinished != null)
                    this.ReadUIDFinished(this._device, new NFCReadUIDFinishedEventArgs(eventResult, null));
            }
        }


        internal void Reset()
        {
            this._readIsPending = false;
        }
        #endregion internal methods
    }
}
