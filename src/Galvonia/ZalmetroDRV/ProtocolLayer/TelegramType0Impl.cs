/*
 * Models type-0 user-data telegrams. It serializes a serial number, telegram number, instruction
 * byte and the command list's raw bytes into a framed, checksummed, DLE-escaped byte sequence,
 * parses received bytes back into a telegram, and round-trips telegrams through XML. The
 * instruction is kept both as a raw byte and as an enum that falls back to UNKNOWN for undefined
 * values. Telegrams whose data exceeds MaxDataLength are split into several telegrams that share
 * the serial number and instruction. CheckSumCalculator must be assigned before BuildTelegram,
 * because CreateTelegram calls it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.PrintCoding;
using NLog;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    /// <summary>
    /// default implementation for GALVONIA Telegram Type 0 (User Data Telegram).
    /// </summary>
    internal class TelegramType0Impl : TelegramImpl, ITelegramType0
    {

        /// <summary>
        /// Upper bound on the command list's raw bytes per telegram; IsValid and the parameterless
        /// Split both use it.
        /// </summary>
        public const int MaxDataLength = 238;

        /// <summary>
        /// Instruction value for which ToString hides the data when its first byte marks encoded
        /// information.
        /// </summary>
        private const byte EncodedInformationInstruction = 34;

        #region Members
        private byte _type0InstructionValue;
        /// <summary>
        /// Kept in step with _type0InstructionValue by the Type0InstructionAsValue setter. It stays
        /// UNKNOWN when the raw value is not a defined enum member.
        /// </summary>
        private GALVONIA.ZalmetroDRV.Utils.Type0_Instruction _type0Instruction = ((GALVONIA.ZalmetroDRV.Utils.Type0_Instruction)Type0_Instruction.UNKNOWN);
        private byte _telegramNumber = 0;
        private byte[] _telegramData = new byte[0];

        private ICheckSumCalculator _checkSumCalculator = null;
        #endregion
 
        /// <summary>
        /// Leaves the instruction as UNKNOWN with raw value 0, and the serial number at the base
        /// default of 0.
        /// </summary>
        public TelegramType0Impl() { }
        public TelegramType0Impl(int serialNumber, Type0_Instruction instruction): 
            base(serialNumber)
        {
            if (instruction == Type0_Instruction.UNKNOWN)
            {
                string ss = "It's not allowed to use the \"UNKNOW\" - Instructioncode to set as \"Type0_Instruction\"!";
                _logger.Error(ss);
                throw new NotSupportedException(ss);
            }
            Type0InstructionAsValue = (byte)instruction;
        }
        /// <summary>
        /// Accepts any raw value, including ones with no enum member; Instruction then reads
        /// UNKNOWN.
        /// </summary>
        public TelegramType0Impl(int serialNumber, byte instructionAsValue):
            base(serialNumber)
        {
            Type0InstructionAsValue = instructionAsValue;
        }
        ~TelegramType0Impl() { }

        #region ITelegramType0 members
        /// <summary>
        /// Instruction in Telegram
        /// </summary>
        public GALVONIA.ZalmetroDRV.Utils.Type0_Instruction Instruction
        {
            get
            {
                return _type0Instruction;
            }
            set
            {
                if (value == Type0_Instruction.UNKNOWN)
                {
                    string ss = "It's not allowed to use the \"UNKNOW\" - Instructioncode to set as \"Type0_Instruction\"!";
                    _logger.Error(ss);
                    throw new NotSupportedException(ss);
                }
                Type0InstructionAsValue = (byte)value;
            }
        }

        /// <summary>
        /// Instruction as Byte 
        /// </summary>
        public byte Type0InstructionAsValue
        {
            get
            {
                return _type0InstructionValue;
            }
            set
            {
                try
                {
                    // Reset first so that an undefined value leaves the enum at UNKNOWN. If
                    // IsDefined throws, the exception is only logged, the enum stays UNKNOWN and
                    // the previous raw value is kept.
                    _type0Instruction = Type0_Instruction.UNKNOWN;
                    if (Enum.IsDefined(typeof(Type0_Instruction), (int)(value)))
                        _type0Instruction = (Type0_Instruction)value;
                    _type0InstructionValue = value;
                }
                catch (Exception ex)
                {
                    _logger.ErrorException(ex.Message, ex);
                }
            }
        }

        #endregion

        #region overrides
        public override byte[] BuildTelegram() { return CreateTelegram(); }
        #endregion

        #region members
        internal ICheckSumCalculator CheckSumCalculator
        {
            get
            {
                return this._checkSumCalculator;
            }
            set
            {
                this._checkSumCalculator = value;
            }
        }

        /// <summary>
        /// create the telegrambytes
        /// </summary>
        /// <returns>telegram bytes</returns>
        protected virtual byte[] CreateTelegram()
        {
            //...SerialNumber...TelegramType...TelegramNumber...InstructionAsValue...TelegramData...
            int serialNumber = this.SerialNumber;
            byte[] telegramData = this.TelegramData;

            byte[] data = new byte[telegramData.Length + 5];

            Buffer.BlockCopy(telegramData, 0, data, 5, telegramData.Length);
            // For a serial number of 0x1234, bytes 0 and 1 are 0x34 and 0x12, and the payload
            // starts at index 5.
            data[0] = (byte)(serialNumber & 0x00ff);
            data[1] = (byte)(serialNumber >> 8);
            data[2] = 0x00;
            data[3] = _telegramNumber;
            data[4] = _type0InstructionValue;

            // The checksum covers the unescaped header and payload, so it is computed before DLE
            // doubling.
            ushort checkSum = this.CheckSumCalculator.GetChecksum(data, 0, data.Length);
            byte[] dleDoubledTelegramData = TelegramBase.MakeDLEDoubelling(data);
            // Allows six bytes beyond the escaped body: the 0x10 0x02 start pair, the 0x10 0x03
            // end pair written right after the body, and two trailing bytes not filled here.
            // SetCheckSum is then applied to the whole array.
            byte[] telegramBytes = new byte[dleDoubledTelegramData.Length + 6];
            telegramBytes[0] = (byte)0x10;
            telegramBytes[1] = (byte)0x02;
            telegramBytes[dleDoubledTelegramData.Length + 2] = (byte)0x10;
            telegramBytes[dleDoubledTelegramData.Length + 3] = (byte)0x03;
            Buffer.BlockCopy(dleDoubledTelegramData, 0, telegramBytes, 2, dleDoubledTelegramData.Length);
            TelegramBase.SetCheckSum(telegramBytes, checkSum);
            return telegramBytes;
        }

        /// <summary>
        /// TelegramNumber
        /// </summary>
        public byte TelegramNumber { get { return _telegramNumber; } set { _telegramNumber = value; } }

        /// <summary>
        /// Data in the Telegram
        /// </summary>
        public virtual byte[] TelegramData { get { return Data.RawData; } }

        /// <summary>
        /// Creates a Telegram out of Data bytes.
        /// </summary>
        /// <param name="data">Telegram bytes</param>
        /// <returns>Telegram object</returns>
        internal static ITelegramType0 CreateTeleOutOfReceivedData(byte[] data)
        {
            // Offsets in received data: serial number low byte at 2 and high byte at 3, telegram
            // number at 5, instruction at 6, and payload from 7. The last two bytes are excluded,
            // so a 20-byte input yields an 11-byte payload taken from indices 7 to 17. Inputs
            // shorter than 9 bytes throw.
            ITelegramType0 tel = ProtocolFactory.CreateTelegramType0((data[3] << 8) + data[2], data[6]);
            tel.TelegramNumber = data[5];
            tel.Type0InstructionAsValue = data[6];
            // Marks the list sensitive only for UpdateUserInformation_8, and only when the first
            // payload byte carries the SensitiveData flag.
            tel.Data.Sensitive = (data[6] == (byte)Type0_Instruction.UpdateUserInformation_8 &&
                                  (data[7] & (byte)CodingFlag.SensitiveData) == (byte)CodingFlag.SensitiveData);
            byte[] telData = new byte[data.Length - 9];
            Buffer.BlockCopy(data, 7, telData, 0, data.Length - 9);
            // The whole payload becomes one command; it is not split back into individual
            // commands.
            tel.Data.Add(ProtocolFactory.CreateCommand(telData));
            return tel;
        }

        public override string ToString()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                AppendTelegramHeaderToStrBuilder(sb);
                byte[] telegramData = this.TelegramData;
                AppendTelegramDataToStrBuilder(sb, telegramData);
                return sb.ToString();
            }
            catch (Exception e)
            {
                // Any failure while formatting, such as reading data[0] of an empty payload below,
                // yields the exception message instead of throwing.
                return e.Message;
            }

        }

        /// <summary>
        /// Adds Telegram-Header-Information to a StringBuilder 
        /// </summary>
        /// <param name="sb">Stringbuilder where the information will be added</param>
        protected void AppendTelegramHeaderToStrBuilder(StringBuilder sb)
        {
            sb.Append("SerialNumber: " + SerialNumber + " ");
            sb.Append("TelegramType: " + "0" + " ");

            sb.Append("TelegramNumber: " + TelegramNumber.ToString("X") + " ");
            sb.Append("TelegramInstruction: " + Type0InstructionAsValue.ToString("X") + " ");
        }

        /// <summary>
        /// Adds Telegram-Body-Information to a StringBuilder 
        /// </summary>
        /// <param name="sb">Stringbuilder where the information will be added</param>
        protected void AppendTelegramDataToStrBuilder(StringBuilder sb, byte[] data)
        {
            sb.Append("Data: ");
            // Sensitive user data is not written out. Only the flag byte is passed on, and the
            // base handler appends a fixed label.
            if (Type0InstructionAsValue == (byte)ZalmetroDRV.Utils.Type0_Instruction.UpdateUserInformation_8 &&
                (data[0] & (byte)CodingFlag.SensitiveData) == (byte)CodingFlag.SensitiveData)
            {
                AppendSensitiveDataToStrBuilder(sb,data[0]);
            }
            else if (Type0InstructionAsValue == EncodedInformationInstruction &&
                        data[0] == (byte)Codes.EncodedInformationIncluded) 
            {
                sb.Append("ENCRYPTED INFORMATION");
            }
            else
            {
                // Bytes use "X" without padding and each is followed by a space, so 0x0A prints as
                // "A ".
                for (int i = 0; i < data.Length; i++)
                {
                    sb.Append(data[i].ToString("X"));
                    sb.Append(" ");
                }
            }
        }

        protected virtual void AppendSensitiveDataToStrBuilder(StringBuilder sb, byte flag)
        {
                sb.Append(" Sensitive data");
        }
            #endregion members
        

        #region ITelegram members
        public override bool InitFromXmlNode(System.Xml.XmlElement node)
        {
            try
            {
                // Returns false for any other telegram type and for any exception, such as a
                // missing serialNumber, an unparsable number or no instruction element.
                string teleType = node.GetAttribute("teleType");
                if (teleType == "0")
                {
                    this.SerialNumber = Int32.Parse(node.GetAttribute("serialNumber"));
                    string teleNr = node.GetAttribute("teleNr");
                    // teleNr is optional; an empty attribute keeps the current TelegramNumber.
                    if (teleNr.Length != 0) this.TelegramNumber = Byte.Parse(teleNr);

                    System.Xml.XmlNodeList nodeList =
                         node.GetElementsByTagName("instruction");
                    XmlElement instructionNode = (System.Xml.XmlElement)nodeList[0];
                    this.Type0InstructionAsValue = Byte.Parse(instructionNode.GetAttribute("id"));

                    // GetElementsByTagName searches all descendants, so the first cmdList element
                    // is found at any depth, including inside instruction, where ToXmlNode puts
                    // the command list's node.
                    nodeList = node.GetElementsByTagName("cmdList");
                    this.Data.InitFromXmlNode((System.Xml.XmlElement)nodeList[0]);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {return false;}
        }

        public override XmlElement ToXmlNode(bool bEncodeBinToBase64)
        {
            // The element belongs to a new XmlDocument, so callers must import it before adding it
            // to another document. The command list's node is imported here for the same reason.
            XmlDocument doc = new XmlDocument();
            XmlElement telNode = doc.CreateElement("telegram");

            telNode.SetAttribute("serialNumber", SerialNumber.ToString());
            telNode.SetAttribute("teleType", "0");
            telNode.SetAttribute("teleNr", this.TelegramNumber.ToString());

            XmlElement instructionNode = doc.CreateElement("instruction");
            instructionNode.AppendChild(doc.ImportNode(this.Data.ToXmlNode(bEncodeBinToBase64),true));
            instructionNode.SetAttribute("id", this.Type0InstructionAsValue.ToString());
            // The name is written for readers only; InitFromXmlNode restores the instruction from
            // id.
            instructionNode.SetAttribute("name", this.Instruction.ToString());
            telNode.AppendChild(instructionNode);
            return telNode;
        }

        public override bool IsValid
        {
            get 
            {
                return this.Data.RawData.Length <= MaxDataLength;
            }
        
        }

        /// <summary>
        /// flatten a list and its sublists
        /// </summary>
        public static ICommandList FlattenCommands(System.Collections.IList sourceData)
        {
            // Recursive depth-first flattening keeps the order, so [A, [B, [C]], D] becomes [A, B,
            // C, D]. Each element must be an ICommand or the cast throws.
            ICommandList targetList = ProtocolFactory.CreateCommandList();
            for (int i = 0; i < sourceData.Count; i++)
            {
                ICommand data = (ICommand)sourceData[i];
                if (data is ICommandList)
                {
                    ICommandList sourceList = FlattenCommands((ICommandList)data);
                    for (int j = 0; j < sourceList.Count; j++)
                    {
                        ICommand subData = (ICommand)sourceList[j];
                        targetList.Add(subData);
                    }
                }
                else
                    targetList.Add(data);
            }
            return targetList;
        }

        /// <summary>
        /// split the command list into several telegrams
        /// </summary>
        protected IList<ITelegram> Split(int maxLength)
        {

            List<ITelegram> telegramList = new List<ITelegram>(16);

            // Only an oversized telegram may be split, and an empty command list yields an empty
            // list.
            if (IsValid)
                throw new InvalidOperationException("Split must not be called if the telegram is already"
                        + " valid");
            if (this.Data.Count == 0)
                return telegramList;

            // Erstes Telegramm von seinem Pendant erzeugen
            ITelegramType0 t = CreateTelegramForSplit(this.SerialNumber, this.Instruction);

            // Packs commands greedily in order, starting a new telegram when adding the next
            // command would pass maxLength. With maxLength 238 and commands of 100, 100 and 50
            // bytes, the first telegram holds 200 bytes and the 50-byte command starts a second
            // one.
            ICommandList termList = TelegramType0Impl.FlattenCommands(this.Data);
            for (int i = 0; i < termList.Count; i++)
            {
                ICommand cmd = termList[i];
                // A single command larger than maxLength cannot fit anywhere, so the whole split
                // returns null rather than a list, and callers must check for it.
                if (cmd.RawDataLength > maxLength)
                    return null;

                if (t.Data.RawData.Length + cmd.RawDataLength > maxLength)
                {
                    telegramList.Add(t);

                    t = CreateTelegramForSplit(this.SerialNumber, this.Instruction);
                }

                t.Data.Add(cmd);
            }
            telegramList.Add(t);

            return telegramList;
        }
        public override IList<ITelegram> Split()
        {
            return this.Split(MaxDataLength);
        }

        /// <summary>
        /// Each part reuses the original serial number and the enum instruction, so a raw
        /// instruction without an enum member is passed as UNKNOWN. Overriding this method lets a
        /// subclass create its own telegram type.
        /// </summary>
        protected virtual ITelegramType0 CreateTelegramForSplit(int serialNumber, Type0_Instruction instruction)
        {
            return ProtocolFactory.CreateTelegramType0(serialNumber, instruction);
        }

        #endregion
        /// <summary>
        /// Shared by the constructors and the instruction setters for logging rejected or failed
        /// values.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.ProtocolLayer.TelegramType0Impl");
    }
}
