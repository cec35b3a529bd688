/*
 * Turns telegrams from classic devices into per-device wrappers and power-on events. When the
 * repository announces a ClassicDeviceImpl, the manager subscribes to its telegrams. A power-on
 * telegram, or an RF printer status flagged as connecting, creates a wrapper through the factory
 * and stores it by serial number. Later telegrams from that serial go to the same wrapper, which
 * queues them for its own event thread. That thread raises ReceivedPowerOn, which the manager
 * forwards as PowerOn and then transmits. One DefaultEncodingProvider instance is shared by the
 * manager and the default factory, so changing DefaultEncoding reaches every wrapper that has no
 * encoding of its own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Classic
{
    internal class ClassicManager : IDisposable, IDefaultEncodingProvider
    {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.ZalmetroDRV.ClassicManager");

        /// <summary>
        /// Occurs when a PowerOn or PowerOff telegram was received.
        /// </summary>
        public event EventHandler<ReceivedTelegramEventArgs> PowerOn;

        /// <summary>
        /// Wrappers keyed by device serial number; entries are added only by CreateNewDevice and
        /// nothing in this class removes them, so a serial registered once keeps receiving
        /// telegrams.
        /// </summary>
        private Dictionary<int, ICommonClassicDeviceInternal> _classicDevices = new Dictionary<int, ICommonClassicDeviceInternal>();
        
       
        private IDeviceRepository _devRepo = null;
        private IDeviceFactory _deviceFactory;
        private DefaultEncodingProvider _defaultEncodingProvider;


        /// <summary>
        ///  Represents the encoding used for text operations on all devices that do not support the
        ///  text encoding protocol.
        /// These devices use code page 850 as default if this property is not modified.
        /// </summary>
        public Encoding DefaultEncoding
        {
            // Reads through to the shared provider, so a wrapper without its own UsedEncoding
            // picks up a new value on its next Write.
            get { return _defaultEncodingProvider.DefaultEncoding; }
            set { _defaultEncodingProvider.DefaultEncoding = value; }
        }

       
        internal class DefaultEncodingProvider : IDefaultEncodingProvider
        {
            private Encoding _defaultEncoding = Encoding.GetEncoding(850);

            public DefaultEncodingProvider()
            {
            }

            public Encoding DefaultEncoding
            {
                get { return _defaultEncoding; }
                set { _defaultEncoding = value; }
            }
        }

        
        internal class DefaultDeviceFactory : IDeviceFactory
        {
            private readonly DefaultEncodingProvider _defaultEncodingProvider;

            public DefaultDeviceFactory(DefaultEncodingProvider defaultEncodongProvider)
            {
                // The provider is held by reference, so every device built here sees the same
                // instance the manager changes through DefaultEncoding.
                _defaultEncodingProvider = defaultEncodongProvider;
            }


            public ICommonClassicDeviceInternal CreateCommonDevice(IDevice dev)
            {
                // Each call builds a new wrapper, whose constructor starts its own event thread
                // and turns off the device's AutoTransmit; ClassicManager stores it and disposes
                // it later.
                return new CommonClassicDevice(dev, _defaultEncodingProvider);
            }
        }

        internal ClassicManager(DefaultEncodingProvider defaultEncodingProvider, IDeviceRepository devRepo, IDeviceFactory deviceFactory)
        {
            _defaultEncodingProvider = defaultEncodingProvider;
            _deviceFactory = deviceFactory;

            _devRepo = devRepo;
            // Subscribing comes last, so the handler runs only after the factory and provider
            // fields are set.
            _devRepo.NewDevice += new EventHandler<DeviceEventArgs>(_devRepo_NewDevice);
        }

        #region Dispose Pattern

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, 
        /// or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Virtual method for dispose operation. Clean up all managed resources here.
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true, the method has been called directly 
        /// or indirectly by a user's code. Managed and unmanaged resources 
        /// can be disposed.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var dev in _classicDevices)
                {
                    // Each wrapper's Dispose stops its event thread and waits up to two seconds
                    // for it to end; the dictionary itself is left unchanged.
                    dev.Value.Dispose();
                }
            }
        }

        #endregion

        private void _devRepo_NewDevice(object sender, DeviceEventArgs e)
        {
            _logger.Debug("NEW DEVICE {0}", e.Device.DeviceType);

            // Only ClassicDeviceImpl instances get a telegram handler; any other device type
            // announced by the repository is ignored by this manager.
            if (e.Device is Devices.Classic.ClassicDeviceImpl)
            {
                Devices.Classic.ClassicDeviceImpl cldev = e.Device as Devices.Classic.ClassicDeviceImpl;
                cldev.ReceivedTelegram += new EventHandler<Utils.ReceivedTelegramEventArgs>(cldev_ReceivedTelegram);
            }
        }

        private void cldev_ReceivedTelegram(object sender, Utils.ReceivedTelegramEventArgs e)
        {

            ICommonClassicDeviceInternal comdev = null;
            int numBytes = 0;

            Devices.IDevice dev = sender as Devices.IDevice;
            // The sender is needed because its serial number is the dictionary key for every
            // branch below.
            if(dev == null)
                return;
            

            Byte[] data = e.Telegram.Data.RawData;
            // This is a direct cast, so a telegram that is not ITelegramType0 throws
            // InvalidCastException here, inside the device's event handler.
            ITelegramType0 tele = (ITelegramType0)e.Telegram;

            switch (tele.Instruction)
            {
                case Type0_Instruction.GALVONIA_POWER_ON_INSTR:
                    {
                        
                        numBytes = tele.Data.RawDataLength;
                        // The payload length chooses the path. A length of 5 to 10 is accepted
                        // with no type check, and fewer than 3 is dropped. A length of 3 or 4, or
                        // 11 and more, must carry a known device type in the top bits of byte 2.
                        if (numBytes >= 5 && numBytes <= 10)
                        {
                            // OMT, KT.
                            _logger.Debug("Power On from OMT");
                        }
                        else if (numBytes < 3)
                        {
                            _logger.Debug("Old firmware version.");
                            // The power-on is dropped: no wrapper is created and no PowerOn event
                            // follows.
                            return;
                        }
                        else
                        {
                            // Keeps the top three bits of byte 2; for example 0x47 gives 0x40,
                            // which is then compared with the GALVONIADeviceType values.
                            byte devType = (byte)(data[2] & 0xE0);
                            switch (devType)
                            {
                                case (byte)GALVONIADeviceType.LEO:
                                    _logger.Debug("Power On from LEO");
                                    break;
                                case (byte)GALVONIADeviceType.DON:
                                    _logger.Debug("Power On from DON");
                                    break;
                                case (byte)GALVONIADeviceType.MAX:
                                    _logger.Debug("Power On from MAX");
                                    break;
                                case (byte)GALVONIADeviceType.LEO_2:
                                    _logger.Debug("Power On from LEO2");
                                    break;
                                default:
                                    _logger.Debug("Power On from unknown device.");
                                    // Returns before any wrapper is created, so later telegrams
                                    // from this serial fall into the default branch and are
                                    // dropped until a power-on is accepted.
                                    return ;
                            }
                        }
                        
                        
                        // A repeated power-on from a known serial reuses its wrapper; checking
                        // first keeps Dictionary.Add in CreateNewDevice from throwing on a
                        // duplicate key.
                        if (_classicDevices.ContainsKey(dev.SerialNumber))
                        {
                            // The device is already in the list.
                        }
                        else
                        {

                            comdev = CreateNewDevice(dev);
                        }

                        // ProcessPowerOn throws if the serial numbers differ. It also clears the
                        // wrapper's queued telegrams before queuing this one, so a power-on
                        // discards work its event thread has not yet handled.
                        _classicDevices[dev.SerialNumber].ProcessPowerOn(tele as ITelegramType0);
                    }
                    break;
                case Type0_Instruction.RF_PRINTER_STATUS_INSTR:
                    HandleRfPrinterStatusInstr(dev, tele as ITelegramType0);
                    break;
                default:
                    // Any other instruction reaches a wrapper only if that device was already
                    // registered by a power-on or a connecting printer status.
                    if (_classicDevices.ContainsKey(dev.SerialNumber) == true)
                    {
                        _classicDevices[dev.SerialNumber].ProcessTelegram(tele as ITelegramType0);
                    }
                    else
                    {
                        _logger.Debug("Telegram from unsupported device type.");
                    }
                    break;

            }
        }


        

        private ICommonClassicDeviceInternal CreateNewDevice(IDevice dev)
        {
            ICommonClassicDeviceInternal comdev;
            comdev = _deviceFactory.CreateCommonDevice(dev);
            // Subscribing before the wrapper is stored and fed its first power-on ensures this
            // handler is attached when the wrapper's thread raises ReceivedPowerOn.
            comdev.ReceivedPowerOn += new EventHandler<ReceivedTelegramEventArgs>(commonDev_ReceivedPowerOn);

            // A new device telegram. Create a control instance.
            _classicDevices.Add(dev.SerialNumber, comdev);
            return comdev;
        }

        private void HandleRfPrinterStatusInstr(IDevice dev, ITelegramType0 telegram)
        {
            byte[] data = telegram.Data.RawData;

            // Byte 2 holds the status flags tested below, so a missing or shorter payload is
            // dropped.
            if (data == null || data.Length < 3)
            {
                _logger.Debug("RF_PRINTER_STATUS_INSTR with insufficient data length.");
                return;
            }

            ICommonClassicDeviceInternal comdev = null;

            // For a known printer, bit 0x80 of byte 2 turns the status into a power-on: 0x81 is
            // handled as a power-on, 0x01 as an ordinary telegram.
            if (_classicDevices.ContainsKey(dev.SerialNumber))
            {
                // The device is already in the list.

                if ((data[2] & 0x80 /*0x80 =	Extended information*/) != 0)
                {
                    // Extended information contained in status instruction.
                    // Generate power on event
                    _logger.Debug("Power On from RF PRINTER");
                    _classicDevices[dev.SerialNumber].ProcessPowerOn(telegram);
                }
                else
                {
                    _logger.Debug("RF_PRINTER_STATUS_INSTR");
                    _classicDevices[dev.SerialNumber].ProcessTelegram(telegram);
                }

            }
            else
            {
                // An unknown printer is registered only when bit 0x01 is set; a status such as
                // 0x80 alone creates nothing and is ignored.
                if ((data[2] & 0x01 /*0x01 =	Device is connecting*/) != 0)
                {
                    // stupid printer mecanism requires unsolicited reply 
                    // to the first 'ready'/'connecting' status message
                    comdev = CreateNewDevice(dev);

                    ITelegramType0 tmp = ProtocolFactory.CreateTelegramType0(dev.SerialNumber, Type0_Instruction.ASCII_SCREEN_INSTR);
                    // The screen telegram goes out through SendInternal right after creation,
                    // before the power-on is queued on the wrapper.
                    comdev.SendInternal(tmp);
                    _logger.Debug("Generate Power On for RF PRINTER");
                    // The status telegram itself serves as the power-on payload, so PowerOn
                    // subscribers receive the status bytes.
                    _classicDevices[dev.SerialNumber].ProcessPowerOn(telegram);

                }
              
            }
        }

        void commonDev_ReceivedPowerOn(object sender, ReceivedTelegramEventArgs e)
        {
            if(PowerOn != null)
            {
                PowerOn(this, e);
                // This runs on the wrapper's event thread, the thread its Transmit requires, so it
                // sends what the PowerOn handlers recorded. With no subscriber, nothing is sent
                // here, and the event thread's own transmit after its loop pass still runs.
                e.Device.Transmit();
            }
        }
    }
}
