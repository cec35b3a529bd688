namespace EldaTor
{
    /// <summary>
    /// CRC16 with polynomial 0x8408 over an 8-byte system ID whose bytes are swapped in pairs
    /// first.
    /// </summary>
    class Crc
    {

        /// <summary>
        /// Calcs the Crc of the bitswapped systemid
        /// </summary>
        /// <param name="data2">systemid which should be used. Should have a length of 8 bytes</param>
        /// <returns>Returns the Crcs of the systemid</returns>

        static public byte[] crc(byte[] data2)
        {
	        // The swap reads indexes 0..7 only: a shorter input throws, and extra bytes stay zero
	        // but still enter the sum.
	        byte[] data = new byte[data2.Length];
            //Schalter im STX00 überfliegen ergibt folgende (interessante) Tabelle:
            data[1] = data2[0];
            data[0] = data2[1];
            data[3] = data2[2];
            data[2] = data2[3];
            data[5] = data2[4];
            data[4] = data2[5];
            data[7] = data2[6];
            data[6] = data2[7];
            // Start value 1 instead of 0 is part of the checksum the devices expect.
            uint crcsum = 1;//wichtig, um korrekte CRC-berechnung zu erlauben
	        for(int i = 0;i < data.Length;i++)
	        {
		        crcsum = crc( (uint)data[i], crcsum);
	        }

	        byte[] result = new byte[2];
	        // The high byte goes first in the result.
	        result[1] = (byte)(crcsum & 0xFF);
            result[0] = (byte)((crcsum >> 8) & 0xFF);
	        return result;
        }

        // CRC16 (Polynom 0x8408), inkrementelle berechnung: crc_sum ist das Ergebnis der letzten berechnung.
        static public uint crc(uint x, uint crc_sum)
        {
	        uint rc = crc_sum;

	        // Processes the low bit first, one bit per step, over 8 bits.
	        for(int j = 0; j < 8 ; ++j,x>>=1)
	        {
		        uint mix = x ^ rc;
		        rc >>= 1;
		        if( (mix & 0x0001) != 0 )
		        {
			        rc ^= 0x8408;
		        }
	        }
	        return rc;
        }
    }
}
