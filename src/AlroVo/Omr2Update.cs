/*
 * Builds flash-write telegrams from a firmware image that has no header. The whole file is sent in
 * 128-byte chunks to consecutive target sectors starting at 192, after a three-byte opening
 * telegram and before a one-byte closing telegram.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlroVo {
    class Omr2Update {
        public static LinkedList<byte[]> getWriteFlashTelegrams(string absoluteFirmwareFilename, bool appendRebootBlock)
        {
            LinkedList<byte[]> list = new LinkedList<byte[]>();
            string debugMessage;
            if (!File.Exists(absoluteFirmwareFilename)) {
                debugMessage = "File does not exist: " + absoluteFirmwareFilename;
                ZalmetroLog.WriteLine(debugMessage);
                throw new ArgumentException(debugMessage, "absoluteFirmwareFilename");
            }
            int target = 192;
            byte[] header = new byte[] { 0x80, 0xAA, 0x56 };
            list.AddLast(header);
            byte[] data = new byte[131];
            System.IO.FileStream fs = System.IO.File.OpenRead(absoluteFirmwareFilename);

            int readAmount = 128;
            int readResult;
            
            // The loop ends on a zero-byte read or after a short read. A 300-byte file yields
            // chunks of 128, 128 and 44 bytes, sent to sectors 192, 193 and 194. An empty file
            // yields only the opening and closing telegrams.
            while (true)
            {
                readResult=fs.Read(data, 3, readAmount);
                if (readResult == 0) {
                    break;
                }
                data[0] = 0x80;
                data[2] = (byte)(target >> 8);
                data[1] = (byte)(target & 0x00ff);
                target++;
                byte[] dataToAdd = new byte[data.Length];
                Buffer.BlockCopy(data, 0, dataToAdd, 0, data.Length);
                list.AddLast(dataToAdd);
                if (readResult < readAmount)//Not 128 chars could be read
                    break;
            }
            fs.Close();
            // Unlike the other formats, a closing telegram is always added: 0x00 when a reboot is
            // wanted and 0x81 otherwise.
            if (appendRebootBlock)
            {
                list.AddLast(new byte[1] { 0x00 });
            }
            else
            {
                list.AddLast(new byte[1] { 0x81 });
            }
            return list;

        }
    }
}
