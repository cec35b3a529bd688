using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Devices.Classic;

namespace GALVONIA.ZalmetroDRV.Devices.Network
{
    internal class NetworkDeviceAddedEventArgs : EventArgs
    {
        public NetworkDeviceAddedEventArgs(INetworkDevice device) { Device = device; }
        public INetworkDevice Device { get; private set; }
    }

    internal class NetworkDeviceRemovedEventArgs : EventArgs
    {
        public NetworkDeviceRemovedEventArgs(INetworkDevice device) { Device = device; }
        public INetworkDevice Device { get; private set; }
    }

    /// <summary>
    /// The network devices (routers, OMBs, OMTs) of the device repository. The routers inspect
    /// the network themselves (RoutingDevice), so inspection here only reports the current list.
    /// </summary>
    internal class GalvoniaNetwork : IGalvoniaNetwork
    {
        private readonly IDeviceRepository _repository;

        public GalvoniaNetwork(IDeviceRepository repository)
        {
            _repository = repository;
            _repository.NewDevice += Repository_NewDevice;
            _repository.DeviceRemoved += Repository_DeviceRemoved;
        }

        void Repository_NewDevice(object sender, DeviceEventArgs e)
        {
            INetworkDevice device = e.Device as INetworkDevice;
            if (device != null && NetworkDeviceAdded != null)
                NetworkDeviceAdded(this, new NetworkDeviceAddedEventArgs(device));
        }

        void Repository_DeviceRemoved(object sender, DeviceEventArgs e)
        {
            INetworkDevice device = e.Device as INetworkDevice;
            if (device != null && NetworkDeviceRemoved != null)
                NetworkDeviceRemoved(this, new NetworkDeviceRemovedEventArgs(device));
        }

        public IList<INetworkDevice> GetNetworkDevices()
        {
            List<INetworkDevice> devices = new List<INetworkDevice>();
            foreach (IDevice device in _repository)
                if (device is INetworkDevice)
                    devices.Add((INetworkDevice)device);
            return devices;
        }

        public bool InspectNetwork(InspectNetworkCallback callback)
        {
            callback(this);
            return true;
        }

        public void StartNetworkInspection(TimeSpan interval)
        {
        }

        public void StopNetworkInspection()
        {
        }

        public bool ResetNetwork()
        {
            return false;
        }

        public event EventHandler<NetworkDeviceAddedEventArgs> NetworkDeviceAdded;
        public event EventHandler<NetworkDeviceRemovedEventArgs> NetworkDeviceRemoved;

        public void Dispose()
        {
            _repository.NewDevice -= Repository_NewDevice;
            _repository.DeviceRemoved -= Repository_DeviceRemoved;
        }
    }
}
