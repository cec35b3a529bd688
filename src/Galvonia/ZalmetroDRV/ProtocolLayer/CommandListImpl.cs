using System.Collections;
using System.Collections.Generic;
using System.Xml;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    /// <summary>
    /// An ordered list of commands; its raw data is the data of all commands one after another.
    /// </summary>
    internal class CommandListImpl : ArrayList, ICommandList
    {
        private bool _isModified;
        private bool _sensitive;

        public new ICommand this[int index]
        {
            get { return (ICommand)base[index]; }
            set { base[index] = value; _isModified = true; }
        }

        public bool IsModified
        {
            get { return _isModified; }
            set { _isModified = value; }
        }

        public int Add(ICommand value)
        {
            _isModified = true;
            return base.Add(value);
        }

        public void Add(IEnumerable<ICommand> commands)
        {
            foreach (ICommand command in commands)
                Add(command);
        }

        public void Add(ICommandList commands)
        {
            foreach (ICommand command in commands)
                Add(command);
        }

        public void Remove(ICommand value)
        {
            _isModified = true;
            base.Remove(value);
        }

        public byte[] RawData
        {
            get
            {
                List<byte> data = new List<byte>();
                foreach (ICommand command in this)
                    data.AddRange(command.RawData);
                return data.ToArray();
            }
            set
            {
                Clear();
                Add(new BaseCommand(value));
            }
        }

        public int RawDataLength
        {
            get
            {
                int length = 0;
                foreach (ICommand command in this)
                    length += command.RawDataLength;
                return length;
            }
        }

        /// <summary>
        /// A list is sensitive when it is marked so or one of its commands is.
        /// </summary>
        public bool Sensitive
        {
            get
            {
                foreach (ICommand command in this)
                    if (command.Sensitive) return true;
                return _sensitive;
            }
            set
            {
                _sensitive = value;
                foreach (ICommand command in this)
                    command.Sensitive = value;
            }
        }

        /// <summary>
        /// The commands of the list and of all lists in it, in order.
        /// </summary>
        public static ICommandList FlattenCommandList(ICommandList commands)
        {
            return TelegramType0Impl.FlattenCommands(commands);
        }

        public bool InitFromXmlNode(XmlElement node)
        {
            Clear();
            foreach (XmlElement cmd in node.GetElementsByTagName("cmd"))
            {
                BaseCommand command = new BaseCommand();
                command.InitFromXmlNode(cmd);
                Add(command);
            }
            return true;
        }

        public XmlElement ToXmlNode(bool bEncodeBinToBase64)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("cmdList");
            foreach (ICommand command in TelegramType0Impl.FlattenCommands(this))
                node.AppendChild(doc.ImportNode(command.ToXmlNode(bEncodeBinToBase64), true));
            return node;
        }
    }
}
