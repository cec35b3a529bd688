using System;
using System.Collections.Generic;
using System.Threading;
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
    /// The network devices (routers, OMBs, OMTs) of the device repository. Inspection is handed on
    /// to the routers (RoutingDevice): each asks for the serial numbers of its network and brings
    /// the repository up to date (NetworkDevice.RequestOMBSNR), at once or on its timer.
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

        private List<RoutingDevice> Routers()
        {
            List<RoutingDevice> routers = new List<RoutingDevice>();
            foreach (INetworkDevice device in GetNetworkDevices())
                if (device is RoutingDevice)
                    routers.Add((RoutingDevice)device);
            return routers;
        }

        /// <summary>
        /// One round: every router asks for its network's serial numbers; the callback runs once
        /// all have answered or timed out. False, and no callback, when no router could send the
        /// request (none, or none has seen the host login).
        /// </summary>
        public bool InspectNetwork(InspectNetworkCallback callback)
        {
            // One count more than the requests, released after all are sent, so that an early
            // answer cannot end the round.
            int pending = 1;
            bool sent = false;
            GetSerialNumberCallback answered = delegate()
            {
                if (Interlocked.Decrement(ref pending) == 0 && callback != null)
                    callback(this);
            };
            foreach (RoutingDevice router in Routers())
            {
                Interlocked.Increment(ref pending);
                if (router.RequestOMBSNR(answered))
                    sent = true;
                else
                    Interlocked.Decrement(ref pending);
            }
            if (!sent)
                return false;
            answered();
            return true;
        }

        /// <summary>
        /// The routers poll at the given interval; a timer already running is restarted with it.
        /// </summary>
        public void StartNetworkInspection(TimeSpan interval)
        {
            foreach (RoutingDevice router in Routers())
            {
                router.StopNetworkInspection();
                router.StartNetworkInspection((int)interval.TotalMilliseconds);
            }
        }

        public void StopNetworkInspection()
        {
            foreach (RoutingDevice router in Routers())
                router.StopNetworkInspection();
        }

        /// <summary>
        /// The driver has no command that turns the network's transmitters off (NetworkDevice.Reset
        /// restarts a device, which is another thing), so this is never successful: false, as
        /// IGalvoniaNetwork says for that case.
        /// </summary>
        public bool ResetNetwork()
        {
            return false;
        }

        public event EventHandler<NetworkDeviceAddedEventArgs> NetworkDeviceAdded;
        public event EventHandler<NetworkDeviceRemovedEventArgs> NetworkDeviceRemoved;

        public void Dispose()
        {
            StopNetworkInspection();
            _repository.NewDevice -= Repository_NewDevice;
            _repository.DeviceRemoved -= Repository_DeviceRemoved;
        }
    }
}
