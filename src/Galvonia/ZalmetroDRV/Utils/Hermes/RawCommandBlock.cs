using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.ZalmetroDRV.Utils.Logging;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
	/// <summary>
	/// Container for commands that are multiplexed via hermes, see documentation for more info		
	/// Represents a command that can be exchanged between the mobile and handheld, without any knowledge of the structure of a data package.
	/// </summary>
	internal class RawCommandBlock
    {
        private int _serviceId = 0;
        private int _address = 0;
        private bool _sensitive = false;
        private IList<byte> _data = null;

		/// <summary>
		/// The constructor that must be used when sending commands
		/// </summary>
        public RawCommandBlock(int serviceId, int address, bool sensitive, IList<byte> data)
		{
			_serviceId = serviceId;
			_address = address;
            _sensitive = sensitive;
			_data = data;
		}

        public int ServiceId
        {
            get { return _serviceId; }
        }

        public int Address
        {
            get { return _address; }
        }
        
        public bool Sensitive
        {
            get { return _sensitive; }
        }
        
        public IList<byte> Data
		{
			get { return _data; }
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("CommandBlock: SID = 0x{0:X2}; Address = 0x{1:X2}; Data =", _serviceId, _address);
            OMTeleLogFormater.AppendLogData(sb, _data, _sensitive, false);
            return sb.ToString();
        }

		/// <summary>
		/// Gets all commandblocks from client data.
		/// </summary>
		/// <returns>
		/// List containing the commandblocks in this packet, in the same order as they are in the packet
		/// </returns>
		internal static IList<RawCommandBlock> GetCommandBlocks(IList<byte> data, int start, int size, bool sensitive)
        {
            List<RawCommandBlock> commandBlocks = new List<RawCommandBlock>();

            int dataOffset = start;

			// Bounds the loop by start + size. Callers pass size already reduced by
			// start.
			while (dataOffset < start + size)
			{
               
				//Check if there is data for an other client service
				if ((start + size - dataOffset) < (2 + 2)) //minimum command block layout ;  1 byte serviceID; 1 byte length; 2 byte address
				{
					throw new InvalidOperationException("Data too small for command block");
				}

                int commandBlockServiceId = data[dataOffset];
                int dataLength = data[dataOffset + 1];
                // A length under 2 cannot hold the address. The second check keeps the data range
                // inside the buffer.
                if (dataLength < 2 || dataOffset + 2 + dataLength > data.Count) //length covers the 2 byte address and the block data
                {
                    throw new InvalidOperationException("Invalid command block length");
                }

                int commandBlockAddress = data[dataOffset + 2] + ((int)data[dataOffset + 3] << 8);
                DataPackageView commandBlockData = new DataPackageView(data, dataOffset + 4, dataLength - 2);

                RawCommandBlock commandBlock = new RawCommandBlock(commandBlockServiceId, commandBlockAddress, sensitive, commandBlockData);
  
				commandBlocks.Add(commandBlock);

                // Advances past the header's two leading bytes plus length. Example: length 6
                // moves 8 bytes ahead (4 data bytes).
                dataOffset += dataLength + 2;
			}
			return commandBlocks;
		}

        [Obsolete("This version shopuld be removed after the switch has been completed. Move it to the RF specific class. It has nothing to do with general hermes")]
        internal static IList<RawCommandBlock> GetCommandBlocks(ITelegramType0 tele)
        {
            switch (tele.Instruction)
            {
                case Type0_Instruction.HERMES_DATA_INSTR:// handheld to mobile
                    // Data starts after one leading byte. Bit 0x01 of the first telegram byte
                    // marks every block as sensitive.
                    return GetCommandBlocks(tele.Data.RawData, 1, tele.Data.RawDataLength - 1, ByteUtils.GetFlag(tele.TelegramData[0], 0x01));

                case Type0_Instruction.GALVONIA_POWER_ON_INSTR:
                    // Data starts after three leading bytes; these blocks are never marked
                    // sensitive.
                    return GetCommandBlocks(tele.Data.RawData, 3, tele.Data.RawDataLength - 3, false);

                default:
                    break;
            }
            return new List<RawCommandBlock>();
        }
	}
}
