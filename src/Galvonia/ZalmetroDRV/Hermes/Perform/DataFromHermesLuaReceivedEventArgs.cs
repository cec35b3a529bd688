/*
 * Carries the device and the reassembled data stream that HermesLua hands to DataReceived handlers
 * when a package flagged last arrives.
 */
using System;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.Hermes.Perform
{
	internal class DataFromHermesLuaReceivedEventArgs : EventArgs
	{
		private HermesDataStream _data;

		private readonly IHermesDevice _device;

		public IHermesDevice Device => _device;

		public HermesDataStream Data => _data;

		public DataFromHermesLuaReceivedEventArgs(IHermesDevice device, HermesDataStream data)
		{
			_device = device;
			_data = data;
		}
	}
}
