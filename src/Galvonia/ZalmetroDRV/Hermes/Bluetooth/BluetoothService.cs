using System;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{

    /// <summary>
    /// Ein Klasse, die einen Bluetooth-Service repräsentiert.
    /// </summary>
    internal class BluetoothService : ServiceBase, IBluetooth
    {
        /// <summary>
        /// Static logger shared by all instances; received blocks are dumped here at debug level.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.ZalmetroDRV.Hermes.Bluetooth.BluetoothService");
        private ISol _device;
        private BluetoothServiceListReceived _blueToothServiceListReceivedCallback = null;
        /// <summary>
        /// Rebuilt from scratch on every service list reply; entries are looked up by ID when
        /// device telegrams arrive.
        /// </summary>
        List<BaseBlueToothService>      _bluetoothDevices = new List<BaseBlueToothService>();
        bool                            _printerProgressEnabled = true;

        /// <summary>
        /// Erstellt einen Bluetooth-Service
        /// </summary>
        /// <param name="target">Zugehöriges Hermes-Device(SOL)</param>
        public BluetoothService(ISol target)
            : base(target, GALVONIA.ZalmetroDRV.Hermes.Commands.HermesService.BLUETOOTH)
        {
            // Subscribes before any request can be sent, so the service list reply cannot arrive
            // without a handler.
            this.ReceivedCommandBlock +=new EventHandler<ReceivedCommandBlockEventArgs>(bluetooth_ReceivedCommandBlock);
            ((GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice)target).PreSaveCommandBlocks += new EventHandler(target_PreSaveCommandBlocks);
            _device = target;
        }

        /// <summary>
        /// Bluetooth kennt zwei Arten von Kommunikation, a) Befehle an den Terminal-Service im Hermes und 2)
        /// Direktkommunikation mit einem verbundenen Peripheriegerät (bspw. dem Bondruckwerk).
        /// Bei der Direktkommunikation dürfen keine Kommandos in die Queue abgelegt werden, da hier die Kommunikation
        /// mit dem Bondruckwagen ununterbrochen ablaufen muss. Dazu wird bei der Aktivierung einer Direktkommunikation die Warteschlage
        /// abgeschaltet und automatisch wieder eingeschaltet, wenn das Event <see cref="PreSaveCommandBlocks"/> für Hermes alle Geräte ausgelöst wird.
        /// </summary>
        private void target_PreSaveCommandBlocks(object sender, EventArgs e)
        {
            // Lets every known Bluetooth device react before the command blocks are saved.
            foreach (BaseBlueToothService bts in _bluetoothDevices)
            {
                bts.PreSaveCommandBlocks();
            }
        }

        /// <summary>
        /// Liefert alle verfügbaren Bluetooth-Geräte
        /// </summary>
        public IList<Bluetooth.IBTService> BTServices 
        { 
            get 
            {
                // Returns a copy, so callers cannot add to or remove from the internal device
                // list, and the copy does not follow later list replies.
                List<Bluetooth.IBTService> newList = new List<IBTService>(_bluetoothDevices.Count);
                foreach (Bluetooth.IBTService service in _bluetoothDevices)
                {
                    newList.Add(service);
                }

                return newList;
            }
        }

        /// <summary>
        /// Ist diese Option auf false gesetzt, so wird e kein Dialog über den Status der Bluetooth-Verbindung auf dem Hermes dargestellt
        /// </summary>
        public bool PrinterProgressEnabled 
        {
            get { return _printerProgressEnabled; }
            set { 
                // Sends the command only on a real change, so repeated assignments of the same
                // value queue nothing; the payload is {2, 1} for enabled and {2, 0} for disabled.
                if (value != this._printerProgressEnabled)
                {
                    _printerProgressEnabled = value;
                    this.Device.Commands.CommandList.Add(
                        GALVONIA.ZalmetroDRV.Hermes.Commands.HermesCommandBuilder.CreateCMDBlock(
                        GALVONIA.ZalmetroDRV.Hermes.Commands.HermesService.BLUETOOTH,
                        0, new byte[]{2, (byte)(_printerProgressEnabled ? 1 : 0 ) }));
                }
            }
        }

	    /// <summary>
	    /// Bei einem Disconnect des SOL muss der Service resetet werden (Angeforderte Service-Liste, PrinterProgress-Dialog).
	    /// </summary>
	    internal void Reset()
	    {
		    // Clearing the pending callback allows GetBTServices again after a disconnect even
		    // though the earlier reply never came.
		    _blueToothServiceListReceivedCallback = null;
		    _printerProgressEnabled = true;
			foreach (var btService in _bluetoothDevices)
				((BaseBlueToothService) btService).Reset();
	    }

        /// <summary>
        /// Abfrage der aktuell am Hermes verbundenen Bluetooth-Geräte. Die <paramref name="callback"/> wird sobald die Antwort eingegeangen ist aufgerufen.
        /// </summary>
        public void GetBTServices(BluetoothServiceListReceived callback)
        {
            // Only one request may be outstanding, because a single callback slot exists; it is
            // freed when the service list reply is handled or on Reset.
            if (_blueToothServiceListReceivedCallback != null)
                throw new InvalidOperationException("GetBluetoothServiceList is called twice before response came!");

            _blueToothServiceListReceivedCallback = callback;

            // Hermes-Service-List abfragen;
            Device.Commands.CommandList.Add(
                GALVONIA.ZalmetroDRV.Hermes.Commands.HermesCommandBuilder.CreateCMDBlock(
                GALVONIA.ZalmetroDRV.Hermes.Commands.HermesService.BLUETOOTH,
                0, new byte[] { 1 }));
        }

        /// <summary>
        /// Block ID 0 is the terminal's own Bluetooth service; any other ID addresses a paired
        /// device with that ID.
        /// </summary>
        void bluetooth_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
    	{
            StringBuilder bld = new StringBuilder("Received: ");
            // Logs ten bytes per line, prefixed with the hex offset; e.g. 23 bytes give lines at
            // offsets 00, 0a and 14. The builder is not reset, so each logged line also repeats
            // all earlier rows.
            for (int i = 0; i < e.Block.Commands.RawData.Length; i+= 10)
            {
                bld.Append(i.ToString("x2") + ": ");
                for (int j = 0; j < 10; j++)
                {
                    if (i + j < e.Block.Commands.RawData.Length)
                    {
                        if (j != 0)
                            bld.Append(' ');
                        bld.Append(e.Block.Commands.RawData[i + j].ToString("x2"));
                    }
                }
                _logger.Debug(bld.ToString());
            }


	        if (e.Block.ID == 0)
	        {
                byte[] data = e.Block.Commands.RawData;
		        // An empty payload throws IndexOutOfRangeException here.
		        Byte cmd = data[0];

	        	switch (cmd)
		        {
		        	case 2: // ServiceList
			        {
                        int pos = 1;
                        // Clear the list
                        foreach (BaseBlueToothService service in _bluetoothDevices)
                        {
                            BaseBlueToothService serv = (BaseBlueToothService)service;
                            // Old device objects are stopped before being dropped, since the reply
                            // replaces the whole list.
                            serv.StopUsage();
                        }

				        _bluetoothDevices.Clear();

                        // Reply layout: count byte, then per device a 16-bit device id and a
                        // 16-bit service type, read by FromToBytes.
                        int numbOfReceivedDevices = data[pos++];
				        for (int x = 0; x < numbOfReceivedDevices; x++)
				        {
					        short btDeviceId = GALVONIA.Hermes.Basic.FromToBytes.BytesToInt16(data, ref pos);
					        BTServiceType serviceType = (BTServiceType)GALVONIA.Hermes.Basic.FromToBytes.BytesToInt16(data, ref pos);
					        switch (serviceType)
					        {
                                case BTServiceType.BELTPRINTER:
                                    {
                                        _bluetoothDevices.Add(new BeltPrinter(_device, this, btDeviceId));
							        } break;

                                // Unknown device types are logged and skipped, so BTServices lists
                                // only belt printers.
                                default:
                                    _logger.Error("Unhandled Bluetooth-device-type " + ((short)serviceType).ToString("X") + " received in the Bluetooth Service");
                                    break;
                            }
				        }

				        // aktiviert den Callback vom User zum abholen der Werte.
				        if (_blueToothServiceListReceivedCallback != null)
                        {
				            // The callback runs while the slot is still set, so a GetBTServices
				            // call made from inside it throws.
				            _blueToothServiceListReceivedCallback();
                            _blueToothServiceListReceivedCallback = null;
                        }
			        } break;

			        default:
				        _logger.Error("Unhandled command " + data[0].ToString("X") + " received in the Bluetooth Service");
				        break;
		        }
			}
	        else
	        {
	        	BaseBlueToothService blueToothService = null;
		        foreach (BaseBlueToothService service in _bluetoothDevices)
		        {
		        	BaseBlueToothService bts = (BaseBlueToothService) service;
			        if (bts.ID == e.Block.ID)
			        {
				        blueToothService = bts;
				        break;
			        }
		        }

		        // Telegrams for unknown IDs are only logged, e.g. when they arrive before the
		        // service list has been received.
		        if (blueToothService == null)
		        {
                    _logger.Error("A telegram for the nonexistent Bluetooth subsystem with ID " + e.Block.ID + " has been received.");
		        }
		        else
		        {
			        blueToothService.ClientTelegramReceived(e.Block);
		        }
	        }
        }

    }
}
