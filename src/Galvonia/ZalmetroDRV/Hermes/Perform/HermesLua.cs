/*
 * Splits outgoing data into transparent-channel packages and reassembles incoming ones. Each
 * package is framed as subcommand 1, a flags byte, a payload length byte and then the payload.
 * SendData cuts a stream into payloads of up to 230 bytes and queues each as a command block on
 * the device. HandleSubsystemCommand parses the same framing: it starts a new _dataStream on the
 * first flag, appends each payload, and raises DataReceived with the stream on the last flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.Hermes.Perform
{
	internal class HermesLua
	{
		/// <summary>
		/// The values act as bit flags: FIRST is 1, LAST is 2 and MIDDLE is 0, so a send that fits
		/// in one package carries 3.
		/// </summary>
		private enum TransparentChannelPackage : byte
		{
			MIDDLE,
			FIRST,
			LAST
		}

		private EventHandler<DataFromHermesLuaReceivedEventArgs> m_dataReceived;

		private IHermesDevice _device;
		private HermesDataStream _dataStream = new HermesDataStream();

		public event EventHandler<DataFromHermesLuaReceivedEventArgs> DataReceived
		{
			// Synchronized locks the instance, so concurrent subscribers cannot overwrite each
			// other's handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_dataReceived = (EventHandler<DataFromHermesLuaReceivedEventArgs>)Delegate.Combine(m_dataReceived, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_dataReceived = (EventHandler<DataFromHermesLuaReceivedEventArgs>)Delegate.Remove(m_dataReceived, value);
			}
		}

		internal HermesLua(IHermesDevice target)
		{
			_device = target;
		}

		internal void HandleSubsystemCommand(IList<byte> commandData)
		{
			byte b = commandData[0];
			if (b == 1)
			{
				byte b2 = commandData[1];
				if ((b2 & 1) != 0)
				{
					_dataStream = new HermesDataStream();
				}
				// Byte 2 holds the payload length, and the payload starts at index 3.
				for (int i = 3; i < commandData[2] + 3; i++)
				{
					_dataStream.WriteByte(commandData[i]);
				}
				if ((b2 & 2) != 0 && m_dataReceived != null)
				{
					m_dataReceived(this, new DataFromHermesLuaReceivedEventArgs(_device, _dataStream));
				}
			}
		}

		public void SendData(HermesDataStream data)
		{
			int i = 0;
			int num = 0;
			TransparentChannelPackage transparentChannelPackage = TransparentChannelPackage.FIRST;
			for (; i < data.Size; i += num)
			{
				num = data.Size - i;
				// A 500-byte stream goes out as 230, 230 and 40 bytes with flags 1, 0 and 2.
				if (num > 230)
				{
					num = 230;
				}
				byte[] array = new byte[num + 3];
				array[0] = 1;
				if (i + num >= data.Size)
				{
					transparentChannelPackage |= TransparentChannelPackage.LAST;
				}
				array[1] = (byte)transparentChannelPackage;
				array[2] = (byte)num;
				for (int j = 0; j < num; j++)
				{
					array[j + 3] = data.ReadByte();
				}
				_device.Commands.AddCMDBlock(14, 1, sensitive: false, ProtocolFactory.CreateCommand(array));
				// Every package after the first is flagged as a middle or last part.
				transparentChannelPackage = TransparentChannelPackage.MIDDLE;
			}
		}
	}
}
