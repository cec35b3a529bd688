using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    /// <summary>
    /// A command block: [service id][length][address lo][address hi][commands...]. The length
    /// counts the two address bytes and the data. Multi-byte values are little-endian, texts are
    /// one length byte followed by UTF-8 bytes.
    /// </summary>
    internal class CommandBlock : CommandImpl, ICommandBlock
    {
        /// <summary>
        /// Most data bytes one block carries.
        /// </summary>
        public const int MAXLENGTH = 233;

        /// <summary>
        /// Service id of the blocks sent to an open file; the device answers them on FILE_IO.
        /// </summary>
        public const int DefaultBackground = (int)HermesService.FILE_IO;

        private int _service = (int)HermesService.UNKNOWN;
        private int _id;
        protected ICommandList _cmdList = ProtocolFactory.CreateCommandList();
        private DataPackageView _commandData;

        public CommandBlock()
        {
        }

        /// <summary>
        /// A received block: its data is one command.
        /// </summary>
        public CommandBlock(RawCommandBlock block)
        {
            _service = block.ServiceId;
            _id = block.Address;
            Sensitive = block.Sensitive;
            _commandData = new DataPackageView(block.Data, 0, block.Data.Count);
            _cmdList.Add(ProtocolFactory.CreateCommand(block.Data));
        }

        public CommandBlock(int service, int id, ICommandList commands)
        {
            _service = service;
            _id = id;
            _cmdList = commands;
        }

        public CommandBlock(HermesService service, int id, ICommandList commands)
            : this((int)service, id, commands)
        {
        }

        /// <summary>
        /// A block from its service id and the bytes after the length: address, then data.
        /// </summary>
        public CommandBlock(int service, IList<byte> addressAndData)
            : this(new RawCommandBlock(service, GetUShort(addressAndData, 0), false,
                new DataPackageView(addressAndData, 2, addressAndData.Count - 2)))
        {
        }

        public HermesService Service
        {
            get { return (HermesService)_service; }
            set { _service = (int)value; }
        }

        public int ServiceByVal
        {
            get { return _service; }
            set { _service = value; }
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public ICommandList Commands
        {
            get { return _cmdList; }
        }

        /// <summary>
        /// Set when the commands change (or a subclass marks it), so that the block is sent again.
        /// </summary>
        public bool IsModified
        {
            get { return _cmdList.IsModified; }
            set { _cmdList.IsModified = value; }
        }

        public DataPackageView CommandData
        {
            get
            {
                if (_commandData != null)
                    return _commandData;
                byte[] data = _cmdList.RawData;
                return new DataPackageView(data, 0, data.Length);
            }
        }

        public override byte[] RawData
        {
            get
            {
                byte[] data = _cmdList.RawData;
                List<byte> raw = new List<byte>(data.Length + 4);
                raw.Add((byte)_service);
                raw.Add((byte)(data.Length + 2));
                AddShort((ushort)_id, raw);
                raw.AddRange(data);
                return raw.ToArray();
            }
            set
            {
                _service = value[0];
                _id = GetUShort(value, 2);
                _cmdList.Clear();
                _cmdList.Add(ProtocolFactory.CreateCommand(new DataPackageView(value, 4, value[1] - 2)));
            }
        }

        public override string ToString()
        {
            return new RawCommandBlock(_service, _id, Sensitive, _cmdList.RawData).ToString();
        }

        /// <summary>
        /// The blocks in data from index on, each as a command block.
        /// </summary>
        public static IEnumerable<ICommandBlock> BuildCmdBlocks(byte[] data, int index)
        {
            List<ICommandBlock> blocks = new List<ICommandBlock>();
            foreach (RawCommandBlock block in RawCommandBlock.GetCommandBlocks(data, index, data.Length - index, false))
                blocks.Add(new CommandBlock(block));
            return blocks;
        }

        #region Encoding of values

        public static void AddByte(byte value, IList<byte> data)
        {
            data.Add(value);
        }

        public static void AddShort(ushort value, IList<byte> data)
        {
            data.Add((byte)value);
            data.Add((byte)(value >> 8));
        }

        public static void AddInt16(short value, IList<byte> data)
        {
            AddShort((ushort)value, data);
        }

        public static void SetShort(ushort value, IList<byte> data, int pos)
        {
            data[pos] = (byte)value;
            data[pos + 1] = (byte)(value >> 8);
        }

        public static ushort GetUShort(IList<byte> data, int pos)
        {
            return (ushort)(data[pos] | (data[pos + 1] << 8));
        }

        public static ushort GetUShort(IList<byte> data, ref int pos)
        {
            ushort value = GetUShort(data, pos);
            pos += 2;
            return value;
        }

        public static short GetShort(IList<byte> data, ref int pos)
        {
            return (short)GetUShort(data, ref pos);
        }

        public static void AddUInt32(uint value, IList<byte> data)
        {
            AddShort((ushort)value, data);
            AddShort((ushort)(value >> 16), data);
        }

        public static void AddInt32(int value, IList<byte> data)
        {
            AddUInt32((uint)value, data);
        }

        public static uint GetUInt(IList<byte> data, int pos)
        {
            return GetUShort(data, pos) | ((uint)GetUShort(data, pos + 2) << 16);
        }

        public static uint GetUInt(IList<byte> data, ref int pos)
        {
            uint value = GetUInt(data, pos);
            pos += 4;
            return value;
        }

        public static int GetInt32(IList<byte> data, ref int pos)
        {
            return (int)GetUInt(data, ref pos);
        }

        public static void AddDouble(double value, IList<byte> data)
        {
            foreach (byte b in BitConverter.GetBytes(value))
                data.Add(b);
        }

        public static double GetDouble(IList<byte> data, int pos)
        {
            byte[] bytes = new byte[8];
            for (int i = 0; i < 8; i++)
                bytes[i] = data[pos + i];
            return BitConverter.ToDouble(bytes, 0);
        }

        /// <summary>
        /// A colour as red, green, blue.
        /// </summary>
        public static void AddColor(Color color, IList<byte> data)
        {
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
        }

        public static Color GetColor(IList<byte> data, ref int pos)
        {
            Color color = Color.FromArgb(data[pos], data[pos + 1], data[pos + 2]);
            pos += 3;
            return color;
        }

        public static void AddText(IList<byte> data, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            if (bytes.Length > 255)
                throw new ArgumentOutOfRangeException("text", "A text holds at most 255 bytes.");
            data.Add((byte)bytes.Length);
            foreach (byte b in bytes)
                data.Add(b);
        }

        /// <summary>
        /// A path is sent as a text.
        /// </summary>
        public static void AddPath(IList<byte> data, string path)
        {
            AddText(data, path);
        }

        public static string GetText(IList<byte> data, int pos, out int endPos)
        {
            int length = data[pos];
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = data[pos + 1 + i];
            endPos = pos + 1 + length;
            return Encoding.UTF8.GetString(bytes);
        }

        #endregion
    }
}
