using System;
using System.Collections.Generic;
using System.Xml;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    /// <summary>
    /// A command: the bytes it puts into a telegram.
    /// </summary>
    internal class CommandImpl : ICommand
    {
        private byte[] _rawData = new byte[0];
        private bool _sensitive;

        public CommandImpl()
        {
        }

        public CommandImpl(IList<byte> commandData)
        {
            _rawData = new byte[commandData.Count];
            commandData.CopyTo(_rawData, 0);
        }

        public virtual byte[] RawData
        {
            get { return _rawData; }
            set { _rawData = value ?? new byte[0]; }
        }

        public virtual int RawDataLength
        {
            get { return RawData.Length; }
        }

        public virtual bool Sensitive
        {
            get { return _sensitive; }
            set { _sensitive = value; }
        }

        public virtual bool InitFromXmlNode(XmlElement node)
        {
            RawData = Convert.FromBase64String(node.GetAttribute("data"));
            return true;
        }

        public virtual XmlElement ToXmlNode(bool bEncodeBinToBase64)
        {
            XmlElement node = new XmlDocument().CreateElement("cmd");
            node.SetAttribute("data", Convert.ToBase64String(RawData));
            return node;
        }
    }
}
