/*
 * Wraps an IOMComm and re-raises each of its events with the proxy as sender. It also records, per
 * serial number, the last Classic power-on data and the time of the last telegram. The table is
 * static, so all proxies share it and CMCService reads it through Devices. Each proxy holds a
 * reference on the CMCService singleton from construction until Dispose or finalization.
 */
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.CMC.Service.Proxy {
	/// <summary>
	/// This is a proxy class to wrap OMComm.
	/// We proxy for it for all the basic features which we want the CMService to support.
	/// In addition to that we do all bookkeeping.
	/// </summary>
	internal class OMCommProxy : IOMComm, IStartable, System.IDisposable {
		/// <summary>
		/// Device information.
		/// </summary>
		internal class ClassicDeviceInfo {
			public GALVONIADeviceType deviceType;
			public int snr;
			public System.DateTime lastTelegramTime;
			public Devices.Classic.Commands.PowerOnInstruction powerOnData;
		}

		/// <summary>
		/// Set to null after being disposed, so any forwarding after an explicit Dispose has no
		/// connection to call.
		/// </summary>
		private IOMComm _comm;
		private bool _disposed = false;
		/// <summary>
		/// Static and shared by every proxy; all access goes through lock(_devices).
		/// </summary>
		private static Dictionary<int, ClassicDeviceInfo> _devices = new Dictionary<int, ClassicDeviceInfo>();

		public OMCommProxy(IOMComm comm) {
			_comm = comm;
			_comm.Connected               += _comm_Connected;
			_comm.ConnectingStateChanged  += _comm_ConnectingStateChanged;
			_comm.ConnectionLost          += _comm_ConnectionLost;
			_comm.ErrorProvider           += _comm_ErrorProvider;
			_comm.ReceivedTelegram        += _comm_ReceivedTelegram;
			// Pairs with the Release in Dispose(bool), so the service keeps running while any
			// proxy is alive.
			CMCService.Instance.AddRef();
		}

		~OMCommProxy() {
			this.Dispose(false);
		}

		public void Dispose() {
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// The inner connection is disposed only on explicit Dispose, not from the finalizer. The
		/// reference is released in both paths, and _disposed makes sure it is released only once.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					if (_comm is System.IDisposable) {
						((System.IDisposable)_comm).Dispose();
						_comm = null;
					}
				}
				CMCService.Instance.Release();
				_disposed = true;
			}
		}

		/// <summary>
		/// A power-on that passes the keepalive filter replaces the whole entry for its serial.
		/// Afterwards any telegram from a recorded serial refreshes lastTelegramTime. A new entry
		/// therefore gets its time stamped right away, and serials never seen powering on are not
		/// tracked. The telegram is then forwarded to subscribers.
		/// </summary>
		void _comm_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e) {
			/* Handle POWER_ON */
			ITelegramType0 type0 = e.Telegram as ITelegramType0;
			if (type0 != null &&
				type0.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR) {
				/* Avoid keepalive */
				if (type0.TelegramData[1] != 255 &&
					type0.TelegramData.Length != 5) {
					ClassicDeviceInfo info = new ClassicDeviceInfo();
					// The device type is taken from the third data byte; the remaining fields come
					// from PowerOnInstruction.Parse.
					info.deviceType = (GALVONIADeviceType)type0.TelegramData[2];
					info.snr = e.Telegram.SerialNumber;
					info.powerOnData =
						new Devices.Classic.Commands.PowerOnInstruction();
					info.powerOnData.Parse(type0);
					lock(_devices) {
						if (_devices.ContainsKey(e.Telegram.SerialNumber))
							_devices[e.Telegram.SerialNumber] = info;
						else
							_devices.Add(e.Telegram.SerialNumber, info);
					}
				}
			}
			/* Remember last telegram for last-telegram-time */
			lock(_devices) {
				if (_devices.ContainsKey(e.Telegram.SerialNumber))
					_devices[e.Telegram.SerialNumber].lastTelegramTime =
						System.DateTime.Now;
			}
			if (ReceivedTelegram != null)
				ReceivedTelegram(this, e);
		}

		void _comm_ErrorProvider(object sender, ErrorProviderEventArgs e) {
			if (ErrorProvider != null)
				ErrorProvider(this, e);
		}

		void _comm_ConnectionLost(object sender, System.EventArgs e) {
			if (ConnectionLost != null)
				ConnectionLost(this, e);
		}

		void _comm_Connected(object sender, System.EventArgs e) {
			if (Connected != null)
				Connected(this, e);
		}

		void _comm_ConnectingStateChanged(object sender, ConnectingEventArgs e) {
			if (ConnectingStateChanged != null)
				ConnectingStateChanged(this, e);
		}

		public event System.EventHandler Connected;

		public event ConnectingEventHandler ConnectingStateChanged;

		public event System.EventHandler ConnectionLost;

		public event System.EventHandler<ErrorProviderEventArgs> ErrorProvider;

		public void Send(ITelegram tele) {
			_comm.Send(tele);
		}

		public event System.EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;
	
		/// <summary>
		/// Returns a copy made under the lock, so callers can iterate it while telegrams keep
		/// arriving. The ClassicDeviceInfo objects inside are the same instances the proxy updates.
		/// </summary>
		public static Dictionary<int, ClassicDeviceInfo> Devices {
			get {
				lock(_devices) {
					return new Dictionary<int,ClassicDeviceInfo>(_devices);
				}
			}
		}

		/// <summary>
		/// Empties the shared table for all proxies at once.
		/// </summary>
		internal static void Reset() {
			lock(_devices) {
				_devices.Clear();
			}
		}

		/// <summary>
		/// Starts the wrapped connection only when it implements IStartable; otherwise this does
		/// nothing.
		/// </summary>
		public void Start() {
			if (_comm is IStartable)
				((IStartable)_comm).Start();
		}
	}
}
