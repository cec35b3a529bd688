using System;
using System.Net;
using GALVONIA.Utils;

namespace GALVONIA.ZalmetroDRV.Utils
{
    /// <summary>
    /// Holds all the configuration properties for the OMDrv.
    /// </summary>
    public class OMConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OMConfig"/> class with the default settings.
        /// </summary>
        public OMConfig()
        {
            // The defaults are Com1, server port 25000 and 115200 baud.
            Init("Com1", System.Environment.MachineName, 25000, GALVONIA_BaudRate.Bd_115200);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OMConfig"/> class with a custom
        /// machinename and defaults for the other values.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        public OMConfig(string machineName)
        {
            Init("Com1", machineName, 25000, GALVONIA_BaudRate.Bd_115200);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="OMConfig"/> class with defaults for
        /// all settings except a custom machinename and com-port.
        /// </summary>
        /// <param name="comPort">The com port.</param>
        /// <param name="machineName">Name of the machine.</param>
        public OMConfig(string comPort, string machineName)
        {
            Init(comPort, machineName, 25000, GALVONIA_BaudRate.Bd_115200);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="OMConfig"/> class with all settings for the OMDrv settable.
        /// </summary>
        /// <param name="comPort">The com port.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="serverPort">The server port.</param>
        /// <param name="baudRate">The baud rate.</param>
        public OMConfig(string comPort, string machineName, int serverPort, GALVONIA_BaudRate baudRate)
        {
            Init(comPort, machineName, serverPort, baudRate);
        }


        private void Init(string comPort, string machineName, int serverPort, GALVONIA_BaudRate baudRate)
        {
            _comPort = comPort;
            // This goes through the property so the ASCII check also applies to constructor input.
            // A null name throws here.
            MachineName = machineName;
            _serverPort = serverPort;
            _baudRate = baudRate;

            // These subscriptions forward monitor changes as the public change events. Init is the
            // only place they are wired.
            _maintenanceMode.Modified += _maintenanceMode_Modified;
            _ackNackFilterEnabled.Modified += _ackNackFilterEnabled_Modified;
        }



        private bool _enableEthernet = true;
        private bool _enableRadio = true;
        private System.Net.IPAddress _localIpAddress = System.Net.IPAddress.Any;
        private string _comPort;
        private string _machineName;
        private int _serverPort;
        private GALVONIA_BaudRate _baudRate;

        /// <summary>
        /// If the machine has several NIC's that broadcast packages can be sent to, this 
        /// parameter is used to select on which to use. If no address is given, the OMDrv
        /// will use the first one it finds.
        /// </summary>
        /// <value>The local NIC address.</value>
        public System.Net.IPAddress LocalIpAddress
        {
            get { return _localIpAddress; }
            set { _localIpAddress = value; }
        }

        /// <summary>
        /// Enables the use of Ethernet connections.
        /// </summary>
        /// <value>enabled</value>
        public bool EnableEthernet
        {
            get
            {
                return _enableEthernet;
            }
            set
            {
                _enableEthernet = value;
            }
        }

        /// <summary>
        /// Enables the use of Radio connections.
        /// </summary>
        /// <value>enabled</value>
        public bool EnableRadio
        {
            get { return _enableRadio; }
            set { _enableRadio = value; }
        }

        /// <summary>
        /// The serial port to which the radio adapter is connected.
        /// </summary>
        /// <value>the name of the port.</value>
        public string ComPort
        {
            get { return _comPort; }
            set { _comPort = value; }
        }

        /// <summary>
        /// The Hostname of the machine that runs OMDrv.
        /// </summary>
        public string MachineName
        {
            get { return _machineName; }
            set
            {
                foreach (char c in value)
                {
                    // A char is never below 0, so only the 127 bound can trigger. Any non-ASCII
                    // character rejects the whole name.
                    if ((int)c > 127 || (int)c < 0)
                        throw new System.FormatException("Hostname can only consist of ASCII characters\n" + " Erroneus MachineName : " + value);

                }
                _machineName = value;
            }

        }

        /// <summary>
        /// The TCP Port on which the XML Server should listen for connections.
        /// To avoid port conflicts, use ports in range 32768-65000.
        /// All terminals using the same configuration (port) will be on the same 
        /// network.
        /// </summary>
        /// <value>the TCP Port on which the galvoniaxml server should communicate with the terminal.</value>
        public int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; }
        }

        /// <summary>
        /// The GALVONIA baud rate in which terminals communicate over the radio network and GALVONIA WLAN.
        /// </summary>
        /// <value>GALVONIA baud rate</value>
        public GALVONIA_BaudRate BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }


        ObjectChangeMonitor<bool> _maintenanceMode = new ObjectChangeMonitor<bool>(false);

        /// <summary>
        /// Enables or disables the maintenance mode.
        /// </summary>
        /// <value>enabled</value>
        /// <remarks>if the maintenance mode is set, all messages are returning unmodified (no INIT and CTLU response confirmation). This means that the firmware has to request the initiation procedure by its own. May be changed during runtime!</remarks>
        internal bool MaintenanceMode
        {
            get { return _maintenanceMode.Value; }
            set { _maintenanceMode.Value = value; }
        }

        internal event ObjectChangeMonitor<bool>.ModifiedDelegate MaintenanceModeChanged;

        /// <summary>
        /// The sender is replaced with this config, so subscribers see the config and not the
        /// monitor.
        /// </summary>
        void _maintenanceMode_Modified(object sender, object oldVal, object newVal)
        {
            if (MaintenanceModeChanged != null)
                MaintenanceModeChanged(this, oldVal, newVal);
        }

        ObjectChangeMonitor<bool> _ackNackFilterEnabled = new ObjectChangeMonitor<bool>(true);

        /// <summary>
        /// Enables or disables the filter to filter out duplicate ack/nack messages. Set the value to true to enable.
        /// </summary>
        /// <value>False to disable the ack/nack filter, set to true to enable the filter.</value>
        /// <remarks>If the ack/nack filter is enabled, all consecutive ack/nack messages from the EMTs are compared to find duplicates. If the previous messages is an ack/nack and the current message is an ack/nack with payload, the previous one gets removed. May be changed during runtime!</remarks>
        internal bool AckNackFilterEnabled
        {
            get { return _ackNackFilterEnabled.Value; }
            set { _ackNackFilterEnabled.Value = value; }
        }

        internal event ObjectChangeMonitor<bool>.ModifiedDelegate AckNackFilterEnabledChanged;

        void _ackNackFilterEnabled_Modified(object sender, object oldVal, object newVal)
        {
            if (AckNackFilterEnabledChanged != null)
                AckNackFilterEnabledChanged(this, oldVal, newVal);
        }

        /// <summary>
        /// The checks run in order, so when both fail, cause holds only the last message. A null
        /// ComPort passes the radio check.
        /// </summary>
        internal bool IsValid(out string cause)
        {
            bool valid = true;
            cause = "";            
            if (EnableRadio && (ComPort == ""))
            {
                valid = false;
                cause = "If .EnableRade is true also a .ComPort must be provided.";
            }
            if (!EnableRadio && !EnableEthernet)
            {
                valid = false;
                cause = ".EnableRadio or .EnableEthernet must be true.";
            }
            return valid;
        }
    }
}
