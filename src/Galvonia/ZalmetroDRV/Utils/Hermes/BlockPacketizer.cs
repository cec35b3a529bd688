using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
	internal class BlockPacketizer
	{
		public void Enqueue(RawCommandBlock block)
		{
			_blocks.Enqueue(block);
		}

		public void Enqueue(IEnumerable<RawCommandBlock> blocks)
		{
			foreach (RawCommandBlock block in blocks)
			{
				Enqueue(block);
			}
		}

		public bool IsEmpty
		{
			get
			{
				return _blocks.Count == 0;
			}
		}

		/// <summary>
		/// Drains queued blocks into packetData until the next block would push it past maxSize;
		/// anything left stays queued for the next call. Consecutive blocks with the same service
		/// id and address share one 4-byte header (service id, length, address low, address high).
		/// The length byte counts the 2 address bytes plus the data.
		/// </summary>
		public void GetPacket(List<byte> packetData, int maxSize)
		{
			//Maximum packet size
			int maxPacketSize = maxSize;

			//Start with 0 data
			int packetByteArraySize = 0;

			//Attributes of block/command currently in packet
			int currentSID = -1;
			int currentAddress = -1;
			int dataByteArraySizeIndex = -1;
			
			while (!(IsEmpty))
			{
				RawCommandBlock block = _blocks.Peek();

                // Starting from -1 forces a header for the first block, since real ids and
                // addresses are not negative.
                bool isNewservice_OR_NewAddress = (currentSID != block.ServiceId) || (currentAddress != block.Address); //allow continuous insert, safe compare

                int newBlockSize = block.Data.Count;

                //Check if we can still append block to a command from the current service
                if (!isNewservice_OR_NewAddress && (newBlockSize + packetByteArraySize > byte.MaxValue))
                {
                    isNewservice_OR_NewAddress = true;
                }

                //If this is a new command/ or a new Service ID, a new command-Info shall be inserted. overhead = 4bytes
                //Command Format: // 1byte serviceID, 1byte data size, 2 byte address. 
                if (isNewservice_OR_NewAddress) newBlockSize += 4;

				// Compared against the whole list, so bytes already in packetData before the call
				// count toward maxSize. A single block larger than maxSize never leaves the queue.
				if (packetData.Count + newBlockSize > maxSize)
				{//Append of this block will exceed maxPacketSize
					break;
				}

				if (isNewservice_OR_NewAddress)
				{
					//Finish current command/ service, save the size of current data in "packetByteArraySize", reset the size counter to zero; starts again with a new command
					if (dataByteArraySizeIndex >= 0)
					{
						packetData[dataByteArraySizeIndex]= (byte)packetByteArraySize;
					}

					// Length starts at 2 because the address bytes count toward it. Example: an
					// address plus 10 data bytes gives a length byte of 12.
					packetByteArraySize = 2;//2bytes for Address

					packetData.Add((byte)block.ServiceId);
					dataByteArraySizeIndex = packetData.Count;
					packetData.Add(0); // we fill this value with the "packetByteArraySize" at the end

					//Insert Address -> 2byte
					packetData.Add((byte)(block.Address & 0xFF));
					// The address is written little-endian; only its low 16 bits are sent.
					packetData.Add((byte)((block.Address & 0xFF00) >> 8));
					currentSID = block.ServiceId;
					currentAddress = block.Address;
				}

				//Add the actual bytearray data or the command
				packetData.AddRange(block.Data);

				packetByteArraySize += block.Data.Count;

				// Dequeued only after the block is written, so a block that did not fit stays at
				// the head.
				_blocks.Dequeue();
			}

			// Closes the last run, which the loop leaves unfinished.
			if (dataByteArraySizeIndex >= 0)
			{
                packetData[dataByteArraySizeIndex] = (byte)packetByteArraySize;
			}
		}

		private Queue<RawCommandBlock> _blocks = new Queue<RawCommandBlock>();
	}
}
