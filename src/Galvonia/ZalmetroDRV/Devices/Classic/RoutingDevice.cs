/*
 * Adds periodic network inspection to routing devices: while maintenance mode is on and a host
 * login has been recorded, a timer repeatedly requests serial numbers. The timer is started by a
 * host login or router transmit telegram and by a switch into maintenance mode. It is stopped by
 * leaving maintenance mode, by sending single-byte router commands other than the two assign
 * commands, and by Dispose.
 */
using System.Threading;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	internal class RoutingDevice : NetworkDevice, IRoutingDevice
	{
        /// <summary>
        /// Default first delay and repeat period of the inspection timer, in milliseconds.
        /// </summary>
        internal const int NETWORK_INSPECTION_DELAY_MS = 3000;

        protected RoutingDevice(GALVONIADeviceType devType, int serialNumber, IOMCommOut output, IOMCommIn input)
            : base(devType, serialNumber, output, input)
        {
            // The handler stays registered for the device's lifetime. Dispose removes it with a
            // fresh delegate, which works because delegates to the same method and target compare
            // equal.
            ProtocolFactory.Configuration.MaintenanceModeChanged += new GALVONIA.Utils.ObjectChangeMonitor<bool>.ModifiedDelegate(Configuration_MaintenanceModeChanged);
        }

        public override void Dispose()
        {
            // Stops the timer before base disposal so no further ticks are scheduled.
            StopNetworkInspection();
            ProtocolFactory.Configuration.MaintenanceModeChanged -= new GALVONIA.Utils.ObjectChangeMonitor<bool>.ModifiedDelegate(Configuration_MaintenanceModeChanged);
            base.Dispose();
        }

        protected override void Send(ITelegramType0 type0Tele)
        {
            // Any single-byte router command except the two assign commands halts inspection
            // before it is sent; all other telegrams pass through untouched.
            if (type0Tele.Instruction == Type0_Instruction.ROUTER_CMD_INSTR
                && type0Tele.Data.RawDataLength == 1)
            {
                if (type0Tele.Data.RawData[0] != (int)RouterCmdDataType0.ASSIGN_ROUTER
                    && type0Tele.Data.RawData[0] != (int)RouterCmdDataType0.ASSIGN_ROUTER_MODE1)
                {
                    StopNetworkInspection();
                }
            }
            base.Send(type0Tele);
        }

		protected override bool OnReceivedTelegramInternal(ITelegram telegram)
		{
            ITelegramType0 type0tele = (ITelegramType0)telegram;
            if (type0tele.Instruction == Type0_Instruction.HOST_LOGIN_INSTR)
            {
                HandleHostLoginInstr();
            }
            else if (type0tele.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
            {
                if( ProtocolFactory.Configuration.MaintenanceMode )
                 StartNetworkInspection();
            }
          // Reports the telegram as not consumed, whatever instruction it carries.
          return false;
		}

        /// <summary>
        /// Synchronized locks on this instance, so the start and stop methods don't interleave
        /// across the timer, configuration-event and sending threads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void StartNetworkInspection()
        {
            StartNetworkInspection(NETWORK_INSPECTION_DELAY_MS);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal void StartNetworkInspection(int interval)
        {
            // Nothing starts until a host login has been recorded. A timer that is already running
            // is kept, so a second call with another interval does not change its period.
            if( _hostLoginReceived && _timerNetInspection == null)
            {
                // The first tick comes after interval ms, then one every interval ms; with the
                // default that means 3000, 6000, 9000 ms and so on.
                _timerNetInspection = new System.Threading.Timer(
                    new System.Threading.TimerCallback(DoNetworkInspection),
                    null, interval, interval);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal void StopNetworkInspection()
        {
            if(_timerNetInspection != null)
            {
                _timerNetInspection.Dispose();
                _timerNetInspection = null;
            }
        }

        private void HandleHostLoginInstr()
        {
            if (ProtocolFactory.Configuration.MaintenanceMode)
                StartNetworkInspection();
        }

        /// <summary>
        /// Each tick only issues the serial-number request; the empty callback means the reply
        /// triggers nothing here.
        /// </summary>
        private void DoNetworkInspection(object state)
        {
            RequestOMBSNR(
                new GetSerialNumberCallback(
                delegate() {}),
                false);
        }

        private void Configuration_MaintenanceModeChanged(object sender, object oldVal, object newVal)
        {
            // newVal holds the new maintenance-mode flag. True tries to start, still subject to
            // the host-login check; false stops.
            if ((bool)newVal)
                StartNetworkInspection();
            else
                StopNetworkInspection();
        }

        System.Threading.Timer _timerNetInspection;
    }
}
