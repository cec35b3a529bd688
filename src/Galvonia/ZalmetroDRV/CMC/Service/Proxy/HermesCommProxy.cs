/*
 * Wraps an IHermesComm so that received command blocks pass through this proxy before reaching its
 * Received subscribers, and sends pass through it before reaching the wrapped link. Incoming
 * traffic updates three static tables shared by every proxy: per-device state, the proxy each
 * source id was last heard on, and per-id junction callbacks that can drop blocks in either
 * direction. The static Inject methods use the route table to reach a device's proxy. Each
 * instance holds a CMCService reference from construction until disposal.
 */
using System;

using System.Collections.Generic;



using System.Net;

using GALVONIA.ZalmetroDRV.Utils.Hermes;

using GALVONIA.ZalmetroDRV.Hermes.Commands;

using GALVONIA.ZalmetroDRV.Utils;

 

namespace GALVONIA.ZalmetroDRV.CMC.Service.Proxy

{
    /// <summary>

    /// Hermes communications proxy implementation. Used in CMC to receive messages

    /// intented for either service or e-log, while e-log is also connected to same copmutation

    /// port as the CMC.

    /// </summary>

    class HermesCommProxy : IHermesComm,IStartable,IDisposable

    {

        /// <summary>
        /// State per source id. An entry is created when a service block whose first data byte is
        /// 0x1 arrives, and later traffic only updates existing entries.
        /// </summary>
        public class HermesDeviceInfo

        {

            public int snr;

            public DateTime lastTelegramTime;

            public DateTime? lastPowerOffTime;

            public DeviceEVENTSolPowerOn powerOnData;

        }

        static Dictionary<int, HermesDeviceInfo> _devices = new Dictionary<int, HermesDeviceInfo>();

        /// <summary>
        /// Maps a source id to the proxy that last received from it. It is filled only by received
        /// traffic, so the Inject methods throw for an id that was never heard.
        /// </summary>
        static Dictionary<int, HermesCommProxy> _teleRoute = new Dictionary<int, HermesCommProxy>();

        static Dictionary<int, RouteJunction> _junctions = new Dictionary<int, RouteJunction>();

        IHermesComm _comm;

 

 

        /// <summary>
        /// outgoing is true when called from Send and false on receive; returning false drops the
        /// blocks, so they are neither sent nor passed to Received subscribers.
        /// </summary>
        public delegate bool RouteJunction(int deviceId,bool outgoing,IEnumerable<RawCommandBlock> commandBlocks);

 

 

        bool _disposed = false;

        /// <summary>
        /// Subscribes to the wrapped link at once, so device state and routes update even before
        /// anyone subscribes to Received; the AddRef here pairs with the single Release in
        /// Dispose(bool).
        /// </summary>
        public HermesCommProxy(IHermesComm comm)

        {

            _comm = comm;

            _comm.Received += _comm_Received;

            CMCService.Instance.AddRef();

        }

 

        /// <summary>
        /// Releases the CMCService reference, but leaves the wrapped link and the route entries
        /// untouched.
        /// </summary>
        ~HermesCommProxy() {

            Dispose(false);

        }

 

        public void Dispose()

        {

            lock(_teleRoute)

            {

                // Keys are gathered first because entries cannot be removed while the dictionary
                // is being enumerated; removing them keeps Inject calls from reaching this
                // disposed instance.
                List<int> removeRoutes=new List<int>();

                foreach (var route in _teleRoute)

                {

                    if (route.Value == this) removeRoutes.Add(route.Key);

                }

                foreach(int snr in removeRoutes) _teleRoute.Remove(snr);

            }

            Dispose(true);

            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing)

        {

            if (!_disposed)

            {

                if (disposing)

                {

                    if (_comm != null)

                    {

                        _comm.Dispose();

                        _comm = null;

                    }

                }

                CMCService.Instance.Release();

            }

            // Because this is set after the first pass, a second Dispose or the finalizer cannot
            // release the CMCService reference again.
            _disposed = true;

        }

 

 

        /// <summary>
        /// Received subscribers are kept here instead of on the wrapped link, so they only see the
        /// blocks that _comm_Received lets through after junction filtering.
        /// </summary>
        EventHandler<CommandBlocksReceivedEventArgs> oc;

        /// <summary>

        /// Get the network IP address for given receiverId. Connects it to true implementation.

        /// </summary>

        /// <param name="receiverId"></param>

        /// <returns></returns>

        IPAddress IHermesComm.GetIPAddress(int receiverId)

        {

            return _comm.GetIPAddress(receiverId);

        }

 

        /// <summary>

        /// Received event. Intercepted and captured in order to be able to give e-log seperate data stream.

        /// </summary>

        public event EventHandler<CommandBlocksReceivedEventArgs> Received

        {

            add { oc+=value ; }

            remove { oc-=value ; }

        }

        /// <summary>
        /// Clears only device state; the route and junction tables are kept.
        /// </summary>
        internal static void Reset()

        {

            lock (_devices)

            {

                _devices.Clear();

            }

        }

 

 

        /// <summary>

        /// Intercept all events and write some device serv state info to lookup table (lastTelegramTime.)

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        void _comm_Received(object sender, CommandBlocksReceivedEventArgs e)

        {

            // Look for device serv change states

            foreach (RawCommandBlock cmd in e.CommandBlocks)

            {

                // Blocks with service id 0 and address 0 update device state before any junction
                // gets a chance to drop the message.
                if(cmd.ServiceId==0 && cmd.Address==0)

                    ProcessDeviceServiceCommandBlock(e.SourceId, cmd);

            }

 

            // log last telegram time

            lock (_devices)

            {

                if (_devices.ContainsKey(e.SourceId)) _devices[e.SourceId].lastTelegramTime = DateTime.Now;

            }

 

            // The last proxy to receive from an id wins, so a device heard on another link is
            // routed through that proxy from then on.
            lock (_teleRoute) { _teleRoute[e.SourceId]=this; }

 

            lock(_junctions)

            {

                if (_junctions.ContainsKey(e.SourceId))

                {

                    // The junction runs while the junction lock is held, so installs and removals
                    // on other threads wait until it returns; subscribers are called only after
                    // the lock is released.
                    if (!_junctions[e.SourceId](e.SourceId, false, e.CommandBlocks)) return;

                }

            }

            if (oc!=null)oc(this, e);

        }

 

        /// <summary>

        /// Process device serv states to global store

        /// </summary>

        /// <param name="snr"></param>

        /// <param name="cmd"></param>

        private static void ProcessDeviceServiceCommandBlock(int snr, RawCommandBlock cmd)

        {

            HermesDeviceInfo info;

            // A first data byte of 0x1 replaces any earlier entry with a fresh one, which resets
            // lastTelegramTime to its default and lastPowerOffTime to null. Bytes 0x3 then 0x0
            // stamp lastPowerOffTime on an existing entry. Any other values change nothing.
            if (cmd.Data[0] == 0x1)

            {

                info = new HermesDeviceInfo();

                info.snr = snr;

                info.powerOnData=new DeviceEVENTSolPowerOn();

                info.powerOnData.Parse(new CommandBlock(cmd));

                lock (_devices)

                {

                    if (_devices.ContainsKey(snr)) _devices[snr] = info;

                    else _devices.Add(snr, info);

                }

            }

            else if (cmd.Data[0] == 0x3)

            {

                if (cmd.Data[1] == 0x0)

                {

                    lock (_devices)

                    {

                        if (_devices.ContainsKey(snr)) _devices[snr].lastPowerOffTime = DateTime.Now;

                    }

                }

            }

        }

 

 

        /// <summary>

        /// Send data to the comm

        /// </summary>

        /// <param name="receiverId">recipient SNR</param>

        /// <param name="commandBlocks">command blocks</param>

        public void Send(int receiverId, IEnumerable<RawCommandBlock> commandBlocks)

        {

            lock(_junctions)

            {

                if (_junctions.ContainsKey(receiverId))

                {

                    // A false result here means the blocks never reach the wrapped link.
                    if (!_junctions[receiverId](receiverId, true, commandBlocks)) return;

                }

            }

            _comm.Send(receiverId, commandBlocks);

        }

 

 

        private static HermesCommProxy FindCommProxyForSNR(int snr)

        {

            lock(_teleRoute)

            {

                if(!_teleRoute.ContainsKey(snr))

                    throw new Exception("Cannot find HermesCommProxy for SNR "+snr);

                return _teleRoute[snr];

            }

        }

 

        /// <summary>

        /// Inject a message to a device as if it were coming from one of the installed comm partners

        /// </summary>

        /// <param name="receiverId"></param>

        /// <param name="commandBlock"></param>

        public static void InjectCommandBlockForDevice(int receiverId, RawCommandBlock commandBlock)

        {

            InjectCommandBlocksForDevice(receiverId, new RawCommandBlock[] { commandBlock });

        }

 

        public static void InjectCommandBlocksForDevice(int receiverId, IEnumerable<RawCommandBlock> commandBlocks)

        {

            HermesCommProxy comm= FindCommProxyForSNR(receiverId);

 

            // Sends straight on the wrapped link, so any junction for receiverId is not called for
            // injected blocks.
            comm._comm.Send(receiverId, commandBlocks);

        }

        /// <summary>

        /// Inject a message as if it came from a device denoted by sourceId

        /// </summary>

        /// <param name="sourceId"></param>

        /// <param name="commandBlock"></param>

        public static void InjectCommandBlockForHost(int sourceId, RawCommandBlock commandBlock)

        {

            InjectCommandBlocksForHost(sourceId, new RawCommandBlock[] { commandBlock });

        }

        public static void InjectCommandBlocksForHost(int sourceId, IEnumerable<RawCommandBlock> commandBlocks)

        {

            HermesCommProxy comm = FindCommProxyForSNR(sourceId);

            // Runs the full receive path with a null sender, so device state, routes and junctions
            // apply as for real traffic, and that proxy's Received subscribers get the blocks.
            comm._comm_Received(null, new CommandBlocksReceivedEventArgs(sourceId, commandBlocks));

        }

        public static Dictionary<int,HermesDeviceInfo> Devices

        {

            get

            {

                lock (_devices)

                {

                    // Returns a copy, so callers can enumerate it without the lock; the
                    // HermesDeviceInfo objects are shared rather than copied and may still change.
                    return new Dictionary<int, HermesDeviceInfo>(_devices);

                }

            }

        }

        public static void InstallJunction(int snr, RouteJunction junction)

        {

            // Each id holds one junction, and installing again replaces the previous one.
            lock (_junctions) { _junctions[snr] = junction; }

        }

        public static void UninstallJunction(int snr)

        {

            lock (_junctions) { _junctions.Remove(snr); }

        }

        public void Start()

        {

            if (_comm is IStartable) ((IStartable)_comm).Start();

        }

    }

}
