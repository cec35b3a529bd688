/*
 * Parses a received byte frame into its raw data, checksums, telegram type and serial number, with
 * static helpers for DLE escaping and checksum bytes. The receiving constructor needs at least 9
 * bytes. It collapses doubled DLE bytes, drops the final two checksum bytes, and rejects results
 * longer than 247 bytes. It then reads the stored checksum from the last two input bytes and
 * computes one over the unescaped data. MakeDLEDoubelling and SetCheckSum are the sending-side
 * counterparts.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;
namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
	/// <summary>Telegram super class.</summary>
	internal class TelegramBase
	{
		#region Protected Vars and Methods	
		
			/// <summary>Raw protocol data.</summary>
			protected byte[] _rawProtocolData;

			/// <summary>Checksum inverted.</summary>
			protected UInt16 _checkSumInverted;

			/// <summary>Checksum received.</summary>
			protected UInt16 _checkSumReceived;

			/// <summary>Serialnumber of the device.</summary>
			protected int _serialNumber = 0;

			/// <summary>This contains the discriminator to decide what concrete telegram it is.</summary>
			protected byte _telegramType = 0;

		#endregion Protected Vars and Methods

		#region CONSTRUCTOR

			internal TelegramBase(byte[] data)
			{
				if (data.Length > 8)
				{
					_rawProtocolData = RemoveDLEDoubleing(data);
                    if (_rawProtocolData.Length > 247)
                    {
                        throw new ArgumentOutOfRangeException("TelegramBase.TelegramBase: Maximal length of a telegram without DLE doubleing is 240 byte data + 9 byte frame. \r\n");
                    }
					// The received checksum is read from the input as given, not from the
					// unescaped copy.
					_checkSumReceived = GetCheckSum(data);
					// The computed value is taken over the unescaped data, so a caller can compare
					// it with ReceivedCheckSum.
					_checkSumInverted = CalculateReceivedDataSumCheckSum(_rawProtocolData);
					// Byte 4 of the unescaped data selects the concrete telegram kind.
					_telegramType=_rawProtocolData[4];
					_serialNumber = GetSerialNumber(_rawProtocolData);
				}
				else
				{
					throw new ArgumentException("TelegramBase.TelegramBase: A correct telegram contains at least 9 bytes.", "TelegramBase.TelegramBase:byte[] data");
				}

			}

			/// for setting the telegram to send
			internal TelegramBase()
			{
			}
		#endregion CONSTRUCTOR

		#region Static Checksum / DLE - Methods
		internal static byte[] RemoveDLEDoubleing(byte[] dataToProcess)
		{
			if (dataToProcess.Length >= 9)
			{
				List<byte> lb = new List<Byte>(dataToProcess.Length);
				int i = 0;

				// The loop stops two bytes early, so the trailing checksum bytes are left out of
				// the result.
				for (i = 0; i < dataToProcess.Length - 2; i++)
				{
					if (dataToProcess[i] == Framing_Protocol.DLE && dataToProcess[i + 1] == Framing_Protocol.DLE)
					{
						// A DLE pair is collapsed: the first byte is skipped and the second added.
						// For example, DLE DLE DLE DLE becomes DLE DLE.
						i++;
					}
					lb.Add(dataToProcess[i]);
				}

				byte[] dataOut = new byte[lb.Count];
				lb.CopyTo(dataOut);
				return dataOut;
			}
			else
			{
				// The rejected bytes are listed as space-separated hex in the exception message.
				StringBuilder sb = new StringBuilder();
				bool first=true;
				foreach (byte b in dataToProcess)
				{ 
					if(!first)
						sb.Append(' ');
					sb.Append(b.ToString("X2"));
					first = false;
				}

				throw new ArgumentOutOfRangeException(string.Format("TelegramBase.RemoveDLEDoubleing: Minimal length of dataToProcess = 9, but telegram only contains {0} bytes:\n{1}",dataToProcess.Length, sb.ToString()));
			}
		}
	

		internal static byte[] MakeDLEDoubelling(byte[] data)
		{
			try
			{
				List<byte> lb = new List<byte>(data.Length * 2);
				for (int i = 0; i < data.Length; i++)
				{
					// Each DLE byte is written twice, the inverse of RemoveDLEDoubleing. It
					// returns null if anything throws.
					if (data[i] == Framing_Protocol.DLE)
						lb.Add(data[i]);
					lb.Add(data[i]);
				}

				return lb.ToArray();
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal static UInt16 GetCheckSum(byte[] data)
		{
			// Little-endian: the low byte comes second-to-last. For example, the trailing bytes
			// 0x34 0x12 give 0x1234.
			return (UInt16) ((data[data.Length - 1] << 8) + data[data.Length - 2]);
		}

		internal static void SetCheckSum(byte[] data, UInt16 Checksum)
		{
			// Writes the checksum back in the byte order GetCheckSum reads it.
			data[data.Length - 1] = (byte) ((Checksum & 0xFF00) >> 8);
			data[data.Length - 2] = (byte) (Checksum & 0xFF);
		}

		private static UInt16 CalculateReceivedDataSumCheckSum(byte[] data)
		{
			// Calls the shared calculator with start offset 2 and length Length-4.
			return SumCheckSumCalculator.Instance.GetChecksum(data, 2, data.Length - 4);
		}

		protected Int32 GetSerialNumber(byte[] data)
		{
			// Little-endian serial at bytes 2 and 3. For example, 0x39 then 0x30 gives 0x3039 =
			// 12345.
			return (Int32)((data[3] << 8) + data[2]);
		}
		#endregion //Static Checksum / DLE - Methods

		#region Properties
		/// <summary>Gets the received checksum.</summary>
		internal UInt16 ReceivedCheckSum
		{
			get  {  return _checkSumReceived; }

		}
			/// <summary>Gets the inverted checksum.</summary>
			internal UInt16 InvertedCheckSum
		{
			get  {   return _checkSumInverted; }
		}

			/// <summary>Gets the raw protocol data.</summary>
			internal byte[] RawProtocolData
		{
			get {     return _rawProtocolData; }
		}

			/// <summary>Gets the serial number.</summary>
			public int SerialNumber
		{
			get{  return _serialNumber;  }
		}

		/// <summary>Gets the telegram type.</summary>
		internal byte TelegramType
		{
			get { return _telegramType; }
		}
		#endregion Properties
	}
}
