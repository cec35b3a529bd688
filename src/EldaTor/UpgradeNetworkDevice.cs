/*
 * Sends a firmware image, already split into blocks, to one network device as a stop-and-wait
 * exchange. StartFWUpgrade subscribes to the device's ReceivedTelegram and sends block 0. Each new
 * ACK stops the 5-second watchdog and sends the next block, which arms it again. The run ends
 * through OnUpgradeFinished, with Okay after the last block or with Timeout when ZalmetroTimer
 * calls ZalmetroTimerElapsed; both paths unsubscribe, stop the timer and raise UpgradeFinished.
 * The device is looked up by serial number on every access rather than kept.
 */
using System;
using System.Collections.Generic;
using AlroVo;
using System.Threading;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.Devices;

namespace EldaTor
{
    class UpgradeNetworkDevice : IZalmetroTimerUser
    {
        private int serialNumber;
        private Device.DeviceType deviceType;

        // upgrade
        private List<byte[]> blocks = null;
        /// <summary>
        /// Index of the block in flight; SendTelegram sends blocks[blockInd], so the index must be
        /// advanced before sending.
        /// </summary>
        private int blockInd = 0;
        /// <summary>
        /// Set once the run has ended; later telegrams are then ignored.
        /// </summary>
        private bool finished = false;

        /// <summary>
        /// Telegram number of the last ACK acted on, used to skip repeated ACKs; -1 before the
        /// first.
        /// </summary>
        private int telnr = -1;

        // ende upgrade

        internal UpgradeNetworkDevice(DeviceRouter device, List<byte[]> blocks)
        {
            // Only the serial number is kept; the device property finds the live object in the
            // detected list each time.
            serialNumber = device.Serialnumber;
            deviceType = device.Devicetype;
            this.blocks = blocks;
        }

        ~UpgradeNetworkDevice()
        {
        }

        private DeviceRouter device
        {
            get
            {
                // Returns null once the device is no longer among the detected devices.
                foreach(var v in LibManager.EldaTorInstance.getDetectedOMBs())
                {
                    if (v.Serialnumber == this.serialNumber)
                        return v;
                }
                return null;
            }
        }

        private IClassicDevice classicDevice
        {
            get
            {
                if(device != null)
                    return (IClassicDevice)device.OmanDRVdevice;
                return null;
            }
        }

        private bool SendNextBlock()
        {
            ZalmetroLog.WriteLine("SendNextBlock - blockInd=" + blockInd.ToString());
            // Pre-increment: with 3 blocks, once block 2 is acknowledged blockInd becomes 3, and
            // false signals the end without sending.
            if ((++blockInd) >= blocks.Count) return false;
            SendTelegram(blockInd);
            return true;
        }

        private void SendTelegram(int index)
        {
            ZalmetroLog.WriteLine(this.device.Serialnumber + " SendTelegram(" + index + ") of " + blocks.Count);
            if (index >= blocks.Count) throw new ArgumentException("index " + index + "in SendTelegram() - blockInd=" + blockInd, "index");
            ZalmetroLog.WriteLine("Send block " + blockInd + " length: " + blocks[blockInd].Length);
            // Armed before sending, so a missing reply leads to ZalmetroTimerElapsed.
            ZalmetroTimer.Watch(this, 5000);
            classicDevice.Commands.SendSequence(this.blocks[this.blockInd]);
            classicDevice.Transmit(Type0_Instruction.ROUTER_CMD_INSTR);
            ZalmetroLog.WriteLine("END SendTelegram");
        }

        private void device_ReceivedTelegram(Object sender, ReceivedTelegramEventArgs e)
        {
            ZalmetroLog.WriteLine("device_ReceivedTelegram");

            IDevice device = (IDevice)sender;
            DeviceRouter upDevice = this.device;
            ITelegramType0 teleIn = (ITelegramType0)e.Telegram;

            ZalmetroLog.WriteLine("Got " + teleIn.Instruction.ToString() + " from " + device.SerialNumber.ToString() +
                " Telegram-Nr " + teleIn.TelegramNumber + " " + teleIn.TelegramNumber.ToString("x"));

            if (!finished && blocks != null)
            {
                if (teleIn.Instruction == Type0_Instruction.ACK_INSTR)
                {
                    // A repeated ACK with the same telegram number is dropped, so one reply cannot
                    // advance two blocks.
                    if (teleIn.TelegramNumber == telnr) return;
                    telnr = teleIn.TelegramNumber;

                        // reset timer
                        ZalmetroTimer.StopWatching(this);

                    // SendNextBlock sends the next block before this test. On the RS232 device the
                    // run ends as soon as the last block has been sent, without waiting for its
                    // ACK; other devices end on the ACK that follows the last block.
                    if (SendNextBlock() == false || (upDevice.Equals(EldaTor.Rs232Device) && blockInd == blocks.Count-1))
                    {
                        finished = true;
                        ((IClassicDevice)upDevice.OmanDRVdevice).ReceivedTelegram -= new EventHandler<ReceivedTelegramEventArgs>(device_ReceivedTelegram);
                        // Same end-of-upgrade marking as the timeout path: version reset to
                        // "0.00", progress 0, status normal.
                        upDevice.AFirmwareFileUploaded();
                        upDevice.Version = "0.00";
                        upDevice.Progress = 0;
                        upDevice.Status = global::EldaTor.Device.Stati.normal;
                        OnUpgradeFinished(this, EldaTorActionResult.Okay);
                    }
                    else
                    {
                        // Ceiling of the share sent: 1 of 3 blocks gives 33.3, shown as 34.
                        int progress = (int)Math.Ceiling(100.0f * blockInd / blocks.Count);

                        ZalmetroLog.WriteLine("progress: " + blockInd + " of " + blocks.Count + " = " + progress + "%");
                        upDevice.Progress = progress;
                    }
                }
                else if (teleIn.Instruction == Type0_Instruction.NAK_INSTR)
                {

                    // A NAK sends nothing again; on the RS232 device it only arms the 5-second
                    // watchdog again, and elsewhere it is ignored.
                    if (upDevice.IsRs232Device)
                    {
                        ZalmetroTimer.Watch(this, 5000);
                    }
                }
            }
        }


        internal DeviceRouter Device
        {
            get
            {
                return device;
            }
        }

        internal int Serialnumber
        {
            get
            {
                return serialNumber;
            }
        }

        internal void StartFWUpgrade()
        {
            ZalmetroLog.WriteLine("StartFWUpgrade(" + device.Serialnumber + ")");
            
            LibManager.EldaTorInstance.fireShutdwonAllowedEvent(true);
            
            finished = false;
            
                ZalmetroLog.WriteLine("Device " + device.Serialnumber + " added device_ReceivedTelegram");
                // Alive checks are turned off on the target for the upgrade, and for the RS232
                // device on every RS485 device too.
                device.CanCheckAlive = false;

                if (device.Equals(EldaTor.Rs232Device))
                {   
                    // OMT devices on RS232 get a one-second pause before the first block.
                    if(device.Devicetype == global::EldaTor.Device.DeviceType.OMT)
                        System.Threading.Thread.Sleep(1000);
                    foreach(var dev in EldaTor.Rs485Devices)
                      dev.CanCheckAlive = false;
                }

                // Removing first keeps a second StartFWUpgrade from attaching the handler twice.
                classicDevice.ReceivedTelegram -= device_ReceivedTelegram;
            
                classicDevice.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(device_ReceivedTelegram);
                blockInd = 0;
                SendTelegram(blockInd);
        }

        internal event EldaTorActionEventHandler UpgradeFinished;

        /// <summary>
        /// Stops the watchdog and detaches the handler before anything else. It then reboots the
        /// device unless it is the RS232 one, fires the device-updated event and raises
        /// UpgradeFinished with the device as sender; that device is looked up again and may be
        /// null.
        /// </summary>
        private void OnUpgradeFinished(UpgradeNetworkDevice upgradeDevice, EldaTorActionResult result)
        {
            ZalmetroTimer.StopWatching(this);
            if (classicDevice != null)
                classicDevice.ReceivedTelegram -= device_ReceivedTelegram;
            if (upgradeDevice.Device != null && !upgradeDevice.Device.Equals(EldaTor.Rs232Device))
            {
                upgradeDevice.Device.Reboot();
            }
            
            LibManager.EldaTorInstance.fireDeviceUpdatedEvent(this.device);
            if (UpgradeFinished != null) UpgradeFinished(upgradeDevice.Device, new EldaTorActionEventArgs(result));
        }

        public String LogId
        {
            get
            {
                return "Upgrade " + deviceType.ToString() + ": " + serialNumber.ToString();
            }
        }


        public void ZalmetroTimerElapsed(int callArg)
        {
            // Marks the run finished first, so a late ACK does nothing.
            finished = true;

            ZalmetroLog.WriteLine("ZalmetroTimerElapsed " + (device == null ? "null" : device.Serialnumber.ToString()));
            // If the device is gone, only the Timeout report is raised.
            if (device != null)
            {
                ZalmetroLog.WriteLine("device " + this.classicDevice.SerialNumber + " Remove eventhandler device_ReceivedTelegram");
                classicDevice.ReceivedTelegram -= device_ReceivedTelegram;
                ZalmetroLog.WriteLine("onBufferEmpty device " + device.Serialnumber);
                device.AFirmwareFileUploaded();
                device.Version = "0.00";
                device.Progress = 0;
                device.Status = global::EldaTor.Device.Stati.normal;

                ZalmetroLog.WriteLine("OnUpgradeFinished device " + device.Serialnumber);
            }
            OnUpgradeFinished(this, EldaTorActionResult.Timeout);       
        }
    }
}
