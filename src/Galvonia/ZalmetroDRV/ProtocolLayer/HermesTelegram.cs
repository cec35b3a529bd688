using System;
using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
	/// <summary>
	/// Represents a Telegram of type 0 carrying instruction Hermes.
    /// 1 plus 237. Total of 238 characters max.
	/// </summary>
    class HermesTelegram 
        : TelegramType0Impl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HermesTelegram"/> class.
        /// </summary>
		public HermesTelegram()
		{
		}

        /// <summary>
		/// Initializes a new instance of the <see cref="HermesTelegram"/> class.
		/// </summary>
        public HermesTelegram( int serialNumber )
			: base( serialNumber, Type0_Instruction.HERMES_DATA_INSTR )
		{
		}
		
        /// <summary>
        /// 1 plus 237. Total of 238 characters max.
        /// </summary>
		public override bool IsValid
		{
			get {
                // The limit applies to the datagram bytes; TelegramData adds one flag byte on top.
                return Data.RawData.Length <= 237; 
            }
		}

		public override IList< ITelegram > Split()
		{
			return Split(237);
		}

        protected override ITelegramType0 CreateTelegramForSplit( int serialNumber, Type0_Instruction instruction )
        {
            ITelegramType0 newTelegram = ProtocolFactory.CreateHermesTelegram( serialNumber );
            return newTelegram;
        }
		
		public override byte[] TelegramData
		{
			get {
				byte[] dataData = new byte[Data.RawData.Length + 1];
				// Only the sensitive flag is written here; the compressed bit is not part of this
				// byte.
				dataData[0] = (byte)(Data.Sensitive?1:0);
				Array.Copy(Data.RawData, 0, dataData, 1, Data.RawData.Length );
			
				return dataData; 
			} 
		}
	}
}
