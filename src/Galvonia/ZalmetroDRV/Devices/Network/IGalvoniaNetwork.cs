using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Devices.Classic;

namespace GALVONIA.ZalmetroDRV.Devices.Network
{
    /// <summary>
    /// Network view of a routing device. Disposing it should end any inspection that was started
    /// with StartNetworkInspection.
    /// </summary>
    internal interface IGalvoniaNetwork : IDisposable
    {
        /// <summary>
        /// Get all devices that are currently linked to the Network.
        /// </summary>
        /// <returns>A list containing all devices, that are currently linked to the GALVONIA-Interface.</returns>
        IList<INetworkDevice> GetNetworkDevices();

        /// <summary>
        /// Performs a network inspection asynchronously. The device types implementing the IRoutingDevice performs
        /// queries on the network to detect devices. For now, only Max and Omb are supporting this feature.
        /// </summary>
        /// <param name="callback">Can be null.</param>
        /// <returns>True, if the callback was set, the autoinspection #
        /// is disabled and the device supports inspection.</returns>
        Boolean InspectNetwork(InspectNetworkCallback callback);

        /// <summary>
        /// Start the inspection, in a certiain time interval. This will override the time setting set
        /// with GALVONIADeviceInformation.SetAutoInscpectNetwork(...).
        /// The Logic on a device-layer is responsible to set the right topology on the device.
        /// After a inspection is stopped using this method, the network topology set on the device
        /// gets obsolete.
        /// </summary>
        /// <param name="interval">inspection interval</param>
        void StartNetworkInspection(TimeSpan interval);

        /// <summary>
        /// Ends the periodic inspection. The topology stored on the device is then no longer kept
        /// up to date.
        /// </summary>
        void StopNetworkInspection();

        /// <summary>
        /// Turns off all BT-Transmitter in the OMB Network. Be sure to call this before you use XSENDNC, NCGLOBAL or other
        /// commands relating to OMB network.
        /// </summary>
        /// <returns>true, if succesful. False in other case</returns>
        Boolean ResetNetwork();

        /// <summary>
        /// NetworkDeviceAdded and NetworkDeviceRemoved report changes that an inspection finds.
        /// </summary>
        event EventHandler<NetworkDeviceAddedEventArgs> NetworkDeviceAdded;
        event EventHandler<NetworkDeviceRemovedEventArgs> NetworkDeviceRemoved;
    }

    /// <summary>
    /// Receives the network once an inspection has finished.
    /// </summary>
    internal delegate void InspectNetworkCallback(IGalvoniaNetwork network);
}
