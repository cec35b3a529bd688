/*
 * Uploads firmware files to a MAX, DON or LEO_2 device block by block, driven by the telegrams the
 * device sends back. InitUpgrade reads the device's reported versions from a telegram, lets the
 * device build its queue of pending updates and prepares the blocks for the first queued file;
 * StartUpgrade then sends block 0. While a file is in progress, each ACK telegram sends the next
 * block. Each send arms a timer whose expiry marks a communication error, which the next ACK
 * undoes by restoring the previous status. _indNextBlock is -1 whenever no file is being sent, and
 * a status telegram moves on to the next queued file.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.Utils;
using AlroVo;
using Type0_Instruction = GALVONIA.ZalmetroDRV.Utils.Type0_Instruction;
using ZaldaVo;

namespace EldaTor.States
{
    /// <summary>
    /// Class for updating firmware of DON, LEO2, MAX
    /// </summary>
    class ClassicFirmwareUpgradeHelper : IZalmetroTimerUser
    {
        #region data members

        Device _device = null;
        ICommands _cmds = null;
        String _firmwarePath = string.Empty;
        FirmwareUpdate _firmwareUpdate = null;
        /// <summary>
        /// Datagrams of the file currently being sent; _indNextBlock indexes the next one to send.
        /// </summary>
        List<Byte[]> _sendBlocks = new List<byte[]>();
        int _indNextBlock = -1;
        /// <summary>
        /// Status saved when the timer expires and put back on the next ACK.
        /// </summary>
        Device.Stati _stateBeforeCommunicationError = Device.Stati.unkown;

        #endregion

        #region constructors

        public ClassicFirmwareUpgradeHelper()
        {
        }

        #endregion

        /// <summary>
        /// Get the filecontents for the next FW filename from the devices version-info
        /// If FirmwareUpdate returns no filename, remove this version from the firmware-version-queue
        /// </summary>
        void GetBlocksOfNextFWFile()
        {
            ZalmetroLog.WriteLine(_device.Serialnumber + " Pending firmware updates " + _device.firmwareVersionsPending.Count);

            // Called from InitUpgrade and on each status telegram; an empty queue throws, and the
            // telegram handler has no catch around this call.
            if (_device.firmwareVersionsPending.Count > 0)
            {
                // Versions that produce no datagrams are dropped from the head of the queue, so
                // the loop stops at the first version that yields blocks.
                while (_device.firmwareVersionsPending.Count > 0)
                {
                    _sendBlocks = new List<byte[]>(_firmwareUpdate.buildUpdateDatagrams(_device, _device.firmwareVersionsPending.First.Value));
                    if (_sendBlocks.Count > 0)
                        break;
                    _device.firmwareVersionsPending.RemoveFirst();
                }

                // When the head of the queue is the success-message entry, the device is told a
                // file was uploaded and its Version is set to the available one.
                if (_device.firmwareVersionsPending.First.Value == FirmwareVersion.firmwareVersionTypes.FirmwareUpdatedSuccessfullyMessage)
                {
                    _device.AFirmwareFileUploaded();
                    _device.Version = _device.AvailableVersion;
                }

            }
            else
            {
                throw new Exception("Got an OM_STATUS_INSTR but there are no more firmware-files pending!");
            }
        }

        /// <summary>
        /// Sends the block at _indNextBlock through the interface matching the device type,
        /// transmits it and advances the index; if the index is already past the end, it logs and
        /// sets the status to unkown instead. Afterwards it either rearms the timer for the next
        /// ACK or, after the last block, stops the timer, clears the in-progress flag, resets the
        /// index to -1 and reports the file as uploaded.
        /// </summary>
        void SendNextBlock()
        {
            ZalmetroLog.WriteLine(_device.Serialnumber + " Send block " + _indNextBlock + " of " + _sendBlocks.Count);
            if (_indNextBlock < _sendBlocks.Count)
            {
                if (_device.Devicetype == Device.DeviceType.MAX)
                    ((IMaxCommands)_cmds).SendSequence(_sendBlocks[_indNextBlock]);
                else if (_device.Devicetype == Device.DeviceType.DON)
                    ((IDonCommands)_cmds).SendSequence(_sendBlocks[_indNextBlock]);
                else
                    ((ILeo2Commands)_cmds).SendSequence(_sendBlocks[_indNextBlock]);
                _device.IDevice.Transmit();
                // Progress scales the index against the last index; with 5 blocks, indices 0..4
                // give 0, 25, 50, 75 and 100.
                _device.Progress = (int)((((double)_indNextBlock * 100) / (_sendBlocks.Count - 1)));
                _indNextBlock++;
            }
            else
            {
                ZalmetroLog.WriteLine("A file for a classic device could not be open");
                _device.Status = Device.Stati.unkown;
            }
            // The timer is armed only while blocks remain, so a device that stops acknowledging
            // partway through a file ends up in ZalmetroTimerElapsed.
            if (_indNextBlock < _sendBlocks.Count)
                ZalmetroTimer.Watch(this, 60 * 100, 1);
            else
            {
                ZalmetroTimer.StopWatching(this);
                _device.UploadOfFirmwareFileInProgress = false;
                _indNextBlock = -1;
                ZalmetroLog.WriteLine(_device.Serialnumber + " Fully sent file ");
                _device.AFirmwareFileUploaded();
            }
        }

        /// <summary>
        /// Replaces the device's version list with values from a telegram's bytes. The pairs at
        /// 7/8, 3/4, 5/6 and 9/10 become the Online, Setup, Desktop and Font versions, and the Font
        /// entry also takes its codepage from byte 11 onward. Telegrams of 9 bytes or fewer return
        /// false without touching the device; otherwise the result is whether the device then has
        /// pending updates.
        /// </summary>
        bool UpdateFirmwareVersionsInDevice(Byte[] telegramData)
        {

            if (telegramData.Length > 9)
            {
                ZalmetroLog.WriteLine(_device.Serialnumber + " Trying to retrieve device's firmware version");
                _device.clearFirmwareVersion();
                FirmwareVersion firmwareVersion = new FirmwareVersion();
                firmwareVersion._deviceType = _device.Devicetype;
                firmwareVersion._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Online;
                firmwareVersion.setFirmwareVersionNumber(telegramData[8], telegramData[7]);
                _device.addFirmwareVersion(firmwareVersion);

                firmwareVersion = new FirmwareVersion();
                firmwareVersion._deviceType = _device.Devicetype;
                firmwareVersion._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Setup;
                firmwareVersion.setFirmwareVersionNumber(telegramData[4], telegramData[3]);
                _device.addFirmwareVersion(firmwareVersion);

                firmwareVersion = new FirmwareVersion();
                firmwareVersion._deviceType = _device.Devicetype;
                firmwareVersion._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Desktop;
                firmwareVersion.setFirmwareVersionNumber(telegramData[6], telegramData[5]);
                _device.addFirmwareVersion(firmwareVersion);

                firmwareVersion = new FirmwareVersion();
                firmwareVersion._deviceType = _device.Devicetype;
                firmwareVersion._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Font;
                firmwareVersion.setFirmwareVersionNumber(telegramData[9], telegramData[10]);
                firmwareVersion.Codepage = FirmwareVersion.codepageBytesToString(telegramData, 11);
                _device.addFirmwareVersion(firmwareVersion);

                _device.initFirmwareUpdatesPending();
                return _device.firmwareVersionsPending.Count > 0;
            }
            return false;
        }

        #region IZalmetroTimerUser Members

        /// <summary>
        /// Uses the serial number, so _device must already have been set by InitUpgrade.
        /// </summary>
        public String LogId
        {
            get { return "ClassicFirmwareUpgradeHelper" + _device.Serialnumber.ToString(); }
        }

        /// <summary>
        /// Runs when no ACK arrived in time after a block. The current status is saved so the next
        /// ACK can restore it, the device is marked with a communication error, and shutdown is
        /// reported as not allowed.
        /// </summary>
        public void ZalmetroTimerElapsed(int callbackArg)
        {
            ZalmetroLog.WriteLine("It seems device " + _device.Serialnumber + " disappeared during FW-Upgrade - status=" + _device.Status);
            _stateBeforeCommunicationError = _device.Status;
            _device.Status = Device.Stati.communication_error;
            LibManager.EldaTorInstance.fireShutdwonAllowedEvent(false);
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Routes device telegrams. An ACK restores a status lost to a timeout and, while a file is
        /// in progress, sends the next block. A power-off instruction with more than 3 data bytes
        /// drops all pending versions and returns the device to normal, and a status instruction
        /// moves on to the next queued file.
        /// </summary>
        internal void HandleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.ACK_INSTR)
            {
                ZalmetroLog.WriteLine(_device.Serialnumber + " ACK received _indNextBlock=" + _indNextBlock);

                // The status is restored before SendNextBlock because that call can itself set the
                // status.
                if (_device.Status == Device.Stati.communication_error)
                {
                    _device.Status = _stateBeforeCommunicationError;
                }
                if (_indNextBlock > -1)
                {
                    SendNextBlock();
                }
            }
            else if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_OFF_INSTR && e.Telegram.Data.RawDataLength > 3)
            {
                _device.firmwareVersionsPending.Clear();
                _device.Status = Device.Stati.normal;
            }
            else if (e.Telegram.Instruction == Type0_Instruction.OM_STATUS_INSTR)
            {
                ZalmetroLog.WriteLine("Status-Instruction -> next FW-file");
                GetBlocksOfNextFWFile();
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Must follow a successful InitUpgrade, which sets _device and fills _sendBlocks; setting
        /// the index to 0 is what makes later ACKs send further blocks.
        /// </summary>
        internal void StartUpgrade(ICommands cmds)
        {
            _cmds = cmds;
            _indNextBlock = 0;
            _device.UploadOfFirmwareFileInProgress = true;
            SendNextBlock();
        }

        /// <summary>
        /// Binds this helper to a device, builds the FirmwareUpdate for the given path, and loads
        /// the reported versions and the first file's blocks. Any exception, such as an unsupported
        /// device type, is caught: the device returns to normal, an action-started event is sent
        /// with shutdown allowed, a cannot-update reason is sent, and false is returned.
        /// </summary>
        internal bool InitUpgrade(ReceivedTelegramType0EventArgs e, Device device, String firmwarePath)
        {
            bool ok = true;
            try
            {
                ZalmetroLog.WriteLine("InitUpgrade device " + device.Devicetype + " " + device.Serialnumber + " InitUpgrade" + e.Telegram);
                _device = device;
                if (_device.Devicetype != Device.DeviceType.MAX
                 && _device.Devicetype != Device.DeviceType.DON
                 && _device.Devicetype != Device.DeviceType.LEO_2)
                    throw new ArgumentException("Cannot upgrade firmware of device-type " + device.Devicetype);
                _firmwarePath = firmwarePath;
                _firmwareUpdate = new FirmwareUpdate(_device, _firmwarePath, EldaTor.isFirmwareUpdateForceMode(), LibManager.EldaTorInstance.Codepage);

                _device.dumpVersions();

                // there might be something wrong with the command telegram and therefore the answer data
                // could have a wrong gramm. so update firmware versions only for those devices, which respond correctly.

                if (ok = UpdateFirmwareVersionsInDevice(e.Telegram.Data.RawData))
                {
                    GetBlocksOfNextFWFile();
                }
                _device.dumpVersions();

            }
            catch (Exception exc)
            {
                ok = false;
                _device.Status = Device.Stati.normal;
                LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_device, false, false, EldaTor.ShutDownAction.Allow);
                LibManager.EldaTorInstance.SendCannotUpdateReason(_device, CannotUpdateReason.FWFileNotFound, exc);
            }
            return ok;
        }

        #endregion
    }
}
