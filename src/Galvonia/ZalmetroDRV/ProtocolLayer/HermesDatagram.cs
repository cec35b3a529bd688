using System;
using System.Collections.Generic;
using System.Xml;

using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Serialization;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{ 
	/// <summary>
	/// Represents a Hermes datagram. Hermes datagram consists of zero or more command blocks enclosed in a Hermes datagram envelope.
	/// When it is necessary to build up Hermes messages by connecting multiple commands together, use this class.
	/// This class can be used to split Hermes datagrams into multiple Hermes messages respecting given BCC block.
	/// </summary>
	internal sealed class HermesDatagram
        : ICommand, ISerialization 
    {
		#region Const

		/// <summary>
		/// Mask for determining if command packages are confidential.
		/// </summary>
		public const byte SensitiveMask		= 0x01;

		/// <summary>
		/// Mask for determining if command packages are compressed.
		/// </summary>
		public const byte IsCompressedMask	= 0x80;

		private const int HeaderLength = 1;
		/// <summary>
		/// Max data length without header
		/// </summary>
		public const int MaxSerialDataLength = 237;

		#endregion

		#region Data members

		/// <summary>
		/// Encoding byte, sensitivity etc.
		/// </summary>
		private byte _enc;
		#endregion

		#region Ctor

		public HermesDatagram()
			:this(new byte[1])
		{			
		}

		private List< ICommand > _commandBlocks = new List< ICommand >();
		public HermesDatagram(byte[] hermesData)
		{
			ValidateHermesData(hermesData, "hermesData");

			_enc = hermesData[0];

			if (hermesData.Length > 2)
				FillCommandsBlocks(hermesData);
		}
		
		private void ValidateHermesData(byte[] hermesData, string paramName)
		{
			if (hermesData == null)
				throw new ArgumentNullException(paramName);
			if (hermesData.Length < 1)
				throw new ArgumentException("Hermes byte array should constaint at least one byte", paramName);
		}

		private void FillCommandsBlocks(byte[] hermesData)
		{
			CommandBlocks.Clear();
			// A compressed payload has no block structure and is kept as one command.
			if (IsCompressed)
			{
                ICommand newCommand = ProtocolFactory.CreateCommand(new DataPackageView(hermesData, 1, hermesData.Length - 1));
				CommandBlocks.Add(newCommand);
				return;
			}

			if (hermesData.Length < 3)
				return;

			int i = 1;
			do
			{
				byte command = hermesData[i];
				// Each block is a command byte, a length byte and that many data bytes; a block
				// that runs past the end ends parsing.
				int len = hermesData[i+1];
				if (i + len + 2 > hermesData.Length)
					break;

				DataPackageView data = new DataPackageView(hermesData, i + 2, len);
				CommandBlock newCommand = new CommandBlock(command, data);
				CommandBlocks.Add(newCommand);
				i += len + 2;
			} while (hermesData.Length > i + 1);
		}

		#endregion

		#region Properties

		#region

		/// <summary>
		/// Raw data retrieved from Hermes datagram
		/// </summary>
		public byte[] RawData
		{
			get 
			{
                List<byte> bytes = new List<byte>();
				bytes.Add(_enc);
				foreach (ICommand command in CommandBlocks)
				{
					bytes.AddRange(command.RawData);
				}
				
				return bytes.ToArray();
			}
			set
			{
				// The setter only validates the value and does not store it.
				ValidateHermesData(value, "value");
			}
		}

		public int RawDataLength 
		{ 
			get { return RawData.Length; }
		}
		#endregion

		#region Sensitive

		/// <summary>
        /// Gets and sets the sensitive flag. This has the same value as <see cref="SensitiveMask"/>.
		/// </summary>
		/// <remarks>The <see cref="SetFlag"/> method is used to set the <see cref="_enc"/> data member.</remarks>
		public bool Sensitive 
		{ 
			get 
			{ 
				return _enc.GetFlag(SensitiveMask); 
			}
			set 
			{ 
				_enc = _enc.SetFlag(SensitiveMask, value); 
			}
		}
		#endregion

		#region IsCompress
		public bool IsCompressed
		{
			get
			{
				return _enc.GetFlag(IsCompressedMask);
			}
		}
		#endregion

		public bool TryAdd(ICommand command)
		{
			// A compressed datagram is one opaque block, so nothing can be added to it.
			if (IsCompressed)
				return false; //cannot add more commands

			CommandBlock newBlock = CreateCommandBlock(command);
			if (newBlock.Commands.Count == 0)
				return false;

			int blockIndex = CommandBlocks.Count - 1;

			//Calculate length of header too
			int length = RawDataLength;
            CommandBlock block = null;
            if (blockIndex >= 0)
            {
                block = CommandBlocks[blockIndex] as CommandBlock;
                if (block != null)
                {
                    //be sure that the same h_sub_sub address is used for union
                    if (block.Service != newBlock.Service || block.ID != newBlock.ID)
                    {
                        block = null;
                    }
                }
            }
            
			bool modified = false;
			//member header only on first use
            int header = block == null ? 4 : 0;
			//MD_ADDRESS_n_DATA_COMM header length is 1, while MD_COMMAND_n_ZERO_DATA is 2. Take maximum!

			//data segment should be max MaxLength-1 long while last byte is used for BCC block.			
			while (MaxLength >= length + newBlock.Commands[0].RawDataLength + header)
			{
				length += newBlock.Commands[0].RawDataLength + header;
				if (block == null)
				{
					block = new CommandBlock();
					block.ServiceByVal = newBlock.ServiceByVal;
					block.ID = newBlock.ID;
					CommandBlocks.Add(block);
					header = 0;
				}

                //commandBlock is created - now append all commands, which fit into this block
                block.Commands.Add(newBlock.Commands[0]);
                newBlock.Commands.RemoveAt(0);
                modified = true;
                if (newBlock.Commands.Count == 0)
                {
                    break;
                }
			}
			return modified;
		}

		private CommandBlock CreateCommandBlock(byte[] data)
		{
			if (data.Length < 2)
			{
				throw new ArgumentException("Does not contain valid Hermes command block. Data are too short.", "data");
			}

			// The length byte must match the rest: 03 02 AA BB is valid, 03 05 AA BB throws.
			if (data[1] != data.Length - 2)
			{
				throw new ArgumentException("Does not contain valid Hermes command block. Length does not match.", "data");
			}
			
			return new CommandBlock(data[0], new DataPackageView(data, 2, data[1]));
		}

		private CommandBlock CreateCommandBlock(ICommand command)
		{
			if (command is CommandBlock)
				return command as CommandBlock;

			return CreateCommandBlock(command.RawData);
		}

		public List< ICommand > CommandBlocks
		{
			get { return _commandBlocks; }
		}
		#endregion		
		
		public int MaxLength
		{
			get { return MaxSerialDataLength + HeaderLength; }
		}

		public int MaxDataLength
		{
			get { return MaxSerialDataLength; }
		}
        #region ISerialization Members

        bool ISerialization.InitFromXmlNode(XmlElement node)
        {
            throw new NotSupportedException();
        }

        XmlElement ISerialization.ToXmlNode(bool bEncodeBinToBase64)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
