using System.Collections.Generic;
using System.Xml;
using System.Collections;
using GALVONIA.ZalmetroDRV.Utils;



namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    using System.Collections.Generic;
    using GALVONIA.ZalmetroDRV.Serialization;
    using NLog;

    /// <summary>
    /// implementation for GALVONIA Telegrams
    /// </summary>
    internal abstract class TelegramImpl : ITelegram
    {
        /// <summary>
        /// Base class for telegrams: holds the serial number and a lazily created command list.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.ProtocolLayer.TelegramImpl");

        #region ITelegram Members
        public abstract byte[] BuildTelegram();
        public abstract bool InitFromXmlNode(System.Xml.XmlElement node);
        public abstract XmlElement ToXmlNode(bool bEncodeBinToBase64);
        public abstract bool IsValid { get; }
        public abstract IList<ITelegram> Split();
        #endregion
        private int _serialNumber = 0;
        private ICommandList _commandList = null;
        public TelegramImpl()
        { }
        public TelegramImpl(int serialNumber)
        {
            _serialNumber = serialNumber;
        }


        /// <summary>
        /// serial number of the telegram, it's an id which identifies a block of telegrams (identical in each telegram)
        /// success messages are identified via this number
        /// </summary>
        public virtual int SerialNumber { get { return _serialNumber; } set { _serialNumber = value; } }


        /// <summary>
        /// Data in the Telegram
        /// </summary>
        public virtual ICommandList Data
        {
            get
            {
                // The list is created on first access, so Data never returns null unless null is
                // assigned.
                if (_commandList == null)
                    _commandList = ProtocolFactory.CreateCommandList();
                return _commandList;
            }
            set
            {
                _commandList = value;
            }
        }



    }
}
