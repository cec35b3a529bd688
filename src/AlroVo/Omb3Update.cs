/*
 * Builds flash-write telegrams for firmware files that keep their start sector, sector length and
 * target sector in six bytes at offset 0x4A6 (1190) rather than at the file start. GetHeaderData
 * returns those values and leaves the stream open. getWriteFlashTelegrams seeks to start sector ×
 * 128 and wraps each 128-byte block in a 131-byte telegram placed after a three-byte opening
 * telegram. It then closes the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlroVo.LegacyFileFormats;

namespace AlroVo {
    class Omb3Update {
        private static System.IO.FileStream GetHeaderData(string path, out
    int startsector, out int sectorlength, out int targetsector) {
            System.IO.FileStream fs = null;
            string debugMessage;
            if (!File.Exists(path)) {
                debugMessage = "File does not exist: " + path;
                ZalmetroLog.WriteLine(debugMessage);
                throw new ArgumentException(debugMessage);
            }

            fs = System.IO.File.OpenRead(path);
            fs.Seek(0x4A6, SeekOrigin.Begin);
            byte[] buf = new byte[16];
            if (fs.Read(buf, 0, 6) != 6) {
                debugMessage = "Could not read the 6 info bytes at address 1190 of firmware-file: " + path;
                ZalmetroLog.WriteLine(debugMessage);
                throw new InvalidDataException(debugMessage);
            }
            // The six bytes are little-endian pairs: bytes 0–1 are the start sector, 2–3 the
            // length in 128-byte blocks, and 4–5 the first target sector.
            startsector = (buf[1] << 8) | (buf[0]);
            sectorlength = (buf[3] << 8) | (buf[2]);
            targetsector = (buf[5] << 8) | (buf[4]);
            return fs;
        }

        public static LinkedList<byte[]> getWriteFlashTelegrams(string absoluteFirmwareFilename, bool appendRebootBlock)
        {
            LinkedList<byte[]> list = new LinkedList<byte[]>();
            
            int startsector, sectorlength, targetsector;
            var fs=GetHeaderData(absoluteFirmwareFilename, out startsector, out sectorlength, out targetsector);
            
            // This opening telegram differs from the one used for the 16-byte-header format only
            // in its middle byte.
            byte[] header = new byte[] { 0x80, 0x54, 0xAA };
            list.AddLast(header);
            int target = targetsector;
            byte[] data = new byte[131];
            long seeek =  startsector*128;
            fs.Seek(seeek, SeekOrigin.Begin);
            for (int i = 0; i < sectorlength; i++)
            {
                // If the file ends before sectorlength full blocks have been read, the whole call
                // fails and no partial list is returned.
                if (fs.Read(data, 3, 128) != 128) {
                    fs.Close();
                    string debugMessage = "Firmware-file shorter than declared sector length: " + absoluteFirmwareFilename;
                    ZalmetroLog.WriteLine(debugMessage);
                    throw new InvalidDataException(debugMessage);
                }
                data[0] = 0x80;
                data[2] = (byte)(target >> 8);
                data[1] = (byte)(target & 0x00ff);
                target++;
                // The shared buffer is overwritten on the next pass, so each telegram is added as
                // its own copy.
                byte[] dataToAdd=new byte[data.Length];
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
