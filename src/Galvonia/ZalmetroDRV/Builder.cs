/*
 * Builds the pair of communication links the driver uses from an OMConfig. The Ethernet and Radio
 * flags pick an Ethernet communication manager, a radio teleprocessor from the protocol factory,
 * or both behind a ConnectionSelector. When neither flag is set, the final else branch also builds
 * both. The finished pair is then passed to PlugInCMCIntegration, which may wrap each link in a
 * proxy and start the singleton CMC REST service when registry settings allow it. If anything
 * throws while the links are being built, every link already created is disposed before the
 * exception is rethrown.
 */
using System;
using NLog;
using System.Net;
using Microsoft.Win32;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV
{
    internal sealed class Builder
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.Builder");

        /// <summary>
        /// On success both out parameters are assigned. omComm is null in Ethernet-only mode, and
        /// hermesComm is the Ethernet manager, the radio channel or the selector over both.
        /// </summary>
        public static void BuildComm(OMConfig configuration, out IOMComm omComm, out IHermesComm hermesComm, IInputDataSynchronizationContext inputContext)
        {
            
            // Both arguments are checked before any link exists, so a null argument throws before
            // anything is created. inputContext is checked first.
            if (inputContext == null) throw new ArgumentException("inputContext must not be null");
            if (configuration == null) throw new ArgumentException("configuration must not be null");

            // Colons are stripped from the port name, so "COM3:" becomes "COM3". This runs before
            // the try, so a failure here has nothing to clean up.
            var comPort = configuration.ComPort.Replace(":", "");

            // These locals are declared outside the try so the catch block can dispose whatever
            // was created before a failure.
            GALVONIA.ZalmetroDRV.Utils.Hermes.IHermesCommChannel radioComm = null;
            Ethernet.Hermes.CommunicationManager ethernetComm = null;
            ConnectionSelector connectionSelector = null;

            try
            {
                if (configuration.EnableEthernet && !configuration.EnableRadio)
                {
                    // Only Ethernet
                    ethernetComm = new Ethernet.Hermes.CommunicationManager(new IPEndPoint(configuration.LocalIpAddress, configuration.ServerPort), configuration.MachineName, inputContext);
                    omComm = null;
                    hermesComm = ethernetComm;
                }
                else if (!configuration.EnableEthernet && configuration.EnableRadio)
                {
                    // Only Radio
                    ProtocolLayer.ProtocolFactory.CreateTeleProcessor(comPort, configuration.BaudRate, out omComm, out radioComm, inputContext);
                    hermesComm = radioComm;
                }
                else
                {
                    // Radio and Ethernet
                    ProtocolLayer.ProtocolFactory.CreateTeleProcessor(comPort, configuration.BaudRate, out omComm, out radioComm, inputContext);
                    ethernetComm = new Ethernet.Hermes.CommunicationManager(new IPEndPoint(configuration.LocalIpAddress, configuration.ServerPort), configuration.MachineName, inputContext);
                    // The selector receives both channels, with the radio channel first in the
                    // array.
                    connectionSelector = new ConnectionSelector(new IHermesCommChannel[] { radioComm, ethernetComm });
                    hermesComm = connectionSelector;
                }

                // This may replace either reference with a proxy. It catches and logs its own
                // exceptions, so the catch below only sees failures from creating the links.
                PlugInCMCIntegration(ref omComm, ref hermesComm);
            }
            catch
            {
                // Cleanup runs in the order selector, Ethernet, radio. The bare throw rethrows the
                // original exception with its stack trace.
                if (connectionSelector != null)
                {
                    connectionSelector.Dispose();
                }

                if (ethernetComm != null)
                {
                    ethernetComm.Dispose();
                }

                if (radioComm != null)
                {
                    radioComm.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Returns without changing anything if the HKLM key is missing, if Enabled is missing, or
        /// if Enabled is 0. It logs an error and returns if Enabled or Port is not an int. Port
        /// defaults to 8080. Every exception is logged rather than thrown, so a failure here never
        /// fails BuildComm.
        /// </summary>
        private static void PlugInCMCIntegration(ref IOMComm omComm, ref IHermesComm hermesComm)
        {
            try
            {
                int port = 8080;

                Microsoft.Win32.RegistryKey cmcKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\GALVONIA\\CMCProvider");

                if (cmcKey == null)
                {
                    return;
                }

                object objEnabled = cmcKey.GetValue("Enabled");

                if (objEnabled == null)
                {
                    return;
                }

                // DWORD registry values are read back as int. A string value such as "1" takes the
                // error branch.
                if (objEnabled is int)
                {
                    if ((int)objEnabled == 0)
                    {
                        return;
                    }
                }
                else
                {
                    _logger.Error("CMC REST service not started. The registy entry for Enabled must be an integer.");
                    return;
                }

                object objPort = cmcKey.GetValue("Port");

                if (objPort != null)
                {
                    if (objPort is int)
                    {
                        port = (int)objPort;
                    }
                    else
                    {
                        _logger.Error("CMC REST service not started. The registy entry for Port must be an integer.");
                        return;
                    }
                }

                //If the radio interface is used we need to proxy the non hermes communication using a cmc aware proxy so we can register incoming
                //non hermes data on our radio interface. This will maintain our internal communication state machine as trough the outside world were
                //fully OM compliant.
                if (omComm != null)
                {
                    // The references are swapped before the service starts. If Start throws
                    // afterwards, the caller still receives the proxied links.
                    omComm = new CMC.Service.Proxy.OMCommProxy(omComm);
                }

                //If the radio interface is used we need to proxy the received hermes packages using a hermes proxy which is able to interpret all the 
                //hermes data sent to the teleprocessor.
                if (hermesComm != null)
                {
                    hermesComm = new CMC.Service.Proxy.HermesCommProxy(hermesComm);
                }

                // The service is a singleton, so Port only takes effect on the first start. Later
                // builds reuse the running service with whatever port it already has.
                if (!CMC.Service.CMCService.Instance.IsStarted)
                {
                    CMC.Service.CMCService.Instance.Port = port;
                    _logger.Debug("Starting the CMC REST service (Port: " + port + ")");
                    CMC.Service.CMCService.Instance.Start();
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Failed to start the CMC REST service", ex);
            }
        }
    }
}
