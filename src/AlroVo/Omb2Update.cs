/*
 * Turns a firmware file that begins with a 16-byte header into the telegrams for a flash write.
 * GetHeaderData checks that the file exists and holds 16 header bytes, then returns the still-open
 * stream together with start sector, sector length and target sector. Each public method seeks to
 * start sector × 128, reads from there and closes the stream itself. getWriteFlashTelegrams sends
 * a three-byte opening telegram, then one 131-byte telegram per 128-byte block, then an optional
 * one-byte reboot telegram.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlroVo.LegacyFileFormats;

namespace AlroVo {
    class Omb2Update {
        private static System.IO.FileStream GetHeaderData(string path, out
int startsector, out int sectorlength, out int targetsector) {
            System.IO.FileStream fs=null;
            string debugMessage;
            if (!File.Exists(path)) {
                debugMessage = "File does not exist: " + path;
                ZalmetroLog.WriteLine(debugMessage);
                throw new ArgumentException(debugMessage);
            }

            fs = System.IO.File.OpenRead(path);
            byte[] buf = new byte[16];
            if (fs.Read(buf, 0, 16) !=16){
              debugMessage = "Could not read th first 16 header bytes of firmware-file: " + path;
              ZalmetroLog.WriteLine(debugMessage);
              throw new InvalidDataException(debugMessage);
            }
            // Each field is two bytes with the low byte first. Bytes 8–9 give the start sector, so
            // 0xC0 0x00 yields 192 and the payload begins at offset 24576. Only the last three
            // fields are passed back to the caller.
            int baseadr = (buf[1]<<8) | (buf[0]);
            int memtype = (buf[3]<<8) | (buf[2]);
            int writeadr = (buf[5]<<8) | (buf[4]);
            int devicetype = (buf[7]<<8) | (buf[6]);
            startsector = (buf[9]<<8) | (buf[8]);
            sectorlength = (buf[11]<<8) | (buf[10]);
            targetsector = (buf[13]<<8) | (buf[12]);
            return fs;
        }

	    /// <summary>
	    /// Only the first two bytes at the payload start are read and compared. A payload shorter
	    /// than two bytes returns false rather than throwing.
	    /// </summary>
	    public static bool getIfForTD145Slash5(string absoluteFirmwareFilename)
	    {
            int startSector, sectorLength, targetSector;
		    var fs=GetHeaderData(absoluteFirmwareFilename, out startSector, out sectorLength, out targetSector);
		    byte[] b=new byte[2];
		    long seeek = startSector*128;
            fs.Seek(seeek, SeekOrigin.Begin);
		
            if (fs.Read(b, 0, 2) != 2)
            {
                fs.Close();
			    return false;//Could not read from File
            }
	
		    fs.Close();
		    return b[0]==0x22 && b[1]==0x10;
	    }

        public static LinkedList<byte[]> getWriteFlashTelegrams(string absoluteFirmwareFilename, bool appendRebootBlock) {
            LinkedList<byte[]> list = new LinkedList<byte[]>();
            int startsector, sectorlength, targetsector;
            var fs=GetHeaderData(absoluteFirmwareFilename, out startsector, out sectorlength, out targetsector);
          
            byte[] header = new byte[] { 0x80, 0x55, 0xAA };
            list.AddLast(header);
            int target = targetsector;
            // One buffer is reused for every block, so each filled telegram is copied before it is
            // added. Without the copy, every list entry would be the same array and would hold the
            // last block.
            byte[] data = new byte[131];
            long seeek = startsector * 128;
            fs.Seek(seeek, SeekOrigin.Begin);
            for (int i = 0; i < sectorlength; i++)
            {
                if (fs.Read(data, 3, 128) != 128)
                {
                    fs.Close();
                    string debugMessage = "Could not read block " + i + " of firmware-file: " + absoluteFirmwareFilename;
                    ZalmetroLog.WriteLine(debugMessage);
                    throw new InvalidDataException(debugMessage);
                }
                data[0] = 0x80;
                // The target sector goes into bytes 1–2 with the low byte first: 0x01C0 gives
                // data[1]=0xC0 and data[2]=0x01. The byte casts keep only the low 16 bits.
                data[2] = (byte)(target >> 8);
                data[1] = (byte)(target & 0x00ff);
                target++;
                byte[] dataToAdd = new byte[data.Length];
                Buffer.BlockCopy(data, 0, dataToAdd, 0, data.Length);
                list.AddLast(dataToAdd);
            }
            fs.Close();
            if (appendRebootBlock)
            {
                list.AddLast(new byte[1] { 0x00 });
            }
            return list;

        }
    }
}
