/*
 * Turns one update file into an ordered list of byte datagrams for a device. buildUpdateDatagrams
 * picks file, file slice, block limit and flash target from the update kind, then reads the slice
 * in 128-byte chunks. Each chunk is wrapped by createFirmwareUpdateDatagram, its chk value is
 * added to a running 16-bit sum, and the nested RLE class packs several datagrams into one packet.
 * A final datagram from createFirmwareWriteDatagram carries the block count, sum and target. The
 * update kind and all RLE buffers are static, so they persist across instances and calls, and
 * RLE.flush must follow the last compress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using AlroVo;

namespace ZaldaVo
{
    /// <summary>
    /// Builds the datagram list for one firmware, font, BLY or message update of a handheld; the
    /// part to build is chosen in buildUpdateDatagrams from the version type passed in.
    /// </summary>
    class FirmwareUpdate
    {
        /// <summary>
        /// Device whose Status is set and for which start events are raised. buildUpdateDatagrams
        /// also takes a device argument, and that argument is the one used for the settings key and
        /// for most failure events.
        /// </summary>
        private EldaTor.Device _eldaTorDevice;

        /// <summary>
        /// Directory prefix for desktop, font and online files. The font path joins it with "/",
        /// the others use Path.Combine, and the BLY name is used without it.
        /// </summary>
        private string _firmwarePath = "";
        private bool _forceFirmwareUpdate = false;

        /// <summary>
        /// Only read to pick the font file name in the Font case.
        /// </summary>
        private EldaTor.EldaTor.Codepages _codepage = EldaTor.EldaTor.Codepages.CODEPAGE_852;

        public FirmwareUpdate(EldaTor.Device device, string firmwarePath, bool forceFirmwareUpdate, EldaTor.EldaTor.Codepages codepage)
        {
            _eldaTorDevice = device;
            this._firmwarePath = firmwarePath;
            this._forceFirmwareUpdate = forceFirmwareUpdate;
            this._codepage = codepage;
        }

        /// <summary>
        /// Order matters only for nothing=0, which is the default of the static field below and the
        /// value buildUpdateDatagrams treats as "no update".
        /// </summary>
        public enum WasSollIchUpdatenEnum { nothing=0, Desktop, Font, Online, Online2, Online3, BLY, SuccessfullyUpdatedMessage };

        /// <summary>
        /// Static, so it is shared by every instance and keeps its last value; a version type not
        /// matched in buildUpdateDatagrams leaves the previous selection in place.
        /// </summary>
        public static WasSollIchUpdatenEnum was_soll_ich_updaten;
        /// <summary>
        /// Adds the data as big-endian 16-bit words modulo 65536, e.g. {0x01, 0x02, 0x03, 0x04}
        /// gives 0x0102 + 0x0304 = 0x0406. The length must be even, since Xval[j + 1] is read for
        /// every even j.
        /// </summary>
        private static int chk(ref byte[] Xval)
        {
            int e = 0;
            int zz = 0;
            for (int i = Xval.Length, j = 0; j < i; j += 2)
            {
                zz++;
                byte wo2 = Xval[j + 1];
                byte wo1 = Xval[j];
                e = ((e + (wo2 + wo1 * 256)) % 65536);
            }
            return e;
        }

        /// <summary>
        /// erzeugt Firmware-Upload-Datagram 
        /// </summary>
        /// <param name="numberofbytes">zahl der bytes, daraus wird die zahl der 4096-Byte-Bloecke berechnet</param>
        /// <param name="checksum"></param>
        /// <param name="targetblock"></param>
        /// <returns></returns>
        private static byte[] createFirmwareWriteDatagram(int numberofbytes, int checksum, int targetblock)
        {
            // Rejects targets below 16 and in 0x34..0x3F; every target set in buildUpdateDatagrams
            // is 0x8000 or more, so it passes.
            if (targetblock < 16 || (targetblock > 0x33 && targetblock < 0x40))
                throw new Exception("Du überschreibst grad wichtige Sachen!");
            // Truncating division: 10112 bytes gives 2 blocks, not 3.
            int numberofblocks = numberofbytes / 4096;
            byte[] dg = new byte[8];
            dg[0] = (byte)0x1B;
            dg[1] = (byte)0xFC;
            // Block count and checksum are written low byte first.
            dg[2] = (byte)numberofblocks;
            dg[3] = (byte)(numberofblocks >> 0x8);
            dg[4] = (byte)checksum;
            dg[5] = (byte)(checksum >> 0x8);
            // Target is sent as a multiple of 0x800, e.g. 0x8000 gives 16 and 0x3F000 gives 126;
            // the byte cast keeps only the low byte.
            dg[6] = (byte)(targetblock / 0x800);
            dg[7] = (byte)0x00;
            AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareWriteDatagramm,"Firmeware WRITE Datagram (1B FC ANZ_BLÖCKE ANZ_BLÖCKE CHK CHK TARGET TARGET)");
            AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareWriteDatagramm, dg);
            return dg;
        }

        private static byte[] createMessageBoxDatagram(byte mode, string caption, string text)
        {
            int x = 0;
            // Size is 3 leading bytes plus caption and text, each followed by one 0, e.g. caption
            // "AB" and text "C" give 8 bytes. Each char is cut to its low byte.
            byte[] b = new byte[3 + caption.Length + 1 + text.Length + 1];
            b[x++] = (byte)27;
            b[x++] = (byte)146;
            b[x++] = mode;
            char[] buffer = caption.ToCharArray();
            for (int i = 0; i < buffer.Length; i++)
            {
                b[x++] = (byte)buffer[i];
            }

            b[x++] = 0;

            char[] buffer_text = text.ToCharArray();
            for (int i = 0; i < buffer_text.Length; i++)
            {
                b[x++] = (byte)buffer_text[i];
            }

            b[x++] = 0;
            return b;
        }

        /// <summary>
        /// Two-byte command ESC 253 that buildUpdateDatagrams sends alone for the SuccessfullyUpdatedMessage
        /// case.
        /// </summary>
        public static byte[] showFirmwareUpdatedFinishedMessagebox()
        {
            byte[] dg = new byte[2];
            dg[0] = 27;
            dg[1] = 253;

            AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmwareUpdateFinishedMessage, dg);
            return dg;
        }

        /// <summary>
        /// erzeugt Firmwareflashingdatagram in den zB CML-Firmeware geschrieben wird
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static byte[] createFirmwareUpdateDatagram(int adress, byte[] data)
        {
            // 135 bytes: ESC 0xFB, a 4-byte little-endian address, one 0 byte and a 128-byte
            // payload. A shorter data array leaves the rest of the payload 0.
            byte[] dgw = new byte[135];
            dgw[0] = 0x1B;
            dgw[1] = 0xFB;
            dgw[2] = (byte)(adress);
            dgw[3] = (byte)(adress >> 0x8);
            dgw[4] = (byte)(adress >> 0x10);
            dgw[5] = (byte)(adress >> 0x18);
            dgw[6] = 0;

            // Each byte pair is swapped, so data {0x12, 0x34} is stored as 0x34, 0x12. Data needs
            // an even length of at most 128.
            for (int i = 0; i < data.Length; i=i+2)
            {
                dgw[i + 7] = data[i + 1];
                dgw[i + 8] = data[i];
            }
            return dgw;
        }

        /// <summary>
        /// Copies the first length bytes and fills any rest with 0, so a 100-byte input becomes 128
        /// bytes and a longer one is cut.
        /// </summary>
        public byte[] padWithZero(byte[] byteArray, int length)
        {
            byte[] outArr = new byte[length];

            for (int i = 0; i < length; i++)
            {
                if (byteArray.Length > i)
                {
                    outArr[i] = byteArray[i];
                }
                else
                {
                    outArr[i] = 0;
                }
            }
            return outArr;
        }

        private bool isZero(byte[] data, ref byte[] dataZero)
        {
            // Starts past the 7 header bytes that createFirmwareUpdateDatagram writes. If the
            // whole payload is zero, dataZero, which needs at least 8 bytes, gets the first six
            // header bytes followed by 1 and 0.
            int i=7;
            for (; i < data.Length; i++)
            {
                if (data[i] != 0) break;
            }
            bool ret = (i >= data.Length);
            if (ret)
            {
                for (i = 0; i < 6; i++) dataZero[i] = data[i];
                dataZero[6] = 1;
                dataZero[7] = 0;
            }
            return ret;
        }

        /// <summary>
        /// Concatenates the collected arrays into one entry at the end of dataList and empties
        /// dataZero so the next run starts fresh.
        /// </summary>
        private void flushZeros(LinkedList<byte[]> dataList, List<byte[]> dataZero)
        {
            MemoryStream ms = new MemoryStream();
            foreach (byte[] data in dataZero)
            {
                ms.Write(data, 0, data.Length);
            }
            ms.Flush();
            byte[] outBytes = ms.ToArray();
            dataList.AddLast(outBytes);
            dataZero.Clear();
        }

        /// <summary>
        /// pro FirmwareUpadte ausgewählten los starten mit WasSollIchUpdatenEnum
        /// </summary>
        /// <param name="device"></param>
        public LinkedList<byte[]> buildUpdateDatagrams(EldaTor.Device device, EldaTor.FirmwareVersion.firmwareVersionTypes updateableFirmwareVersionType)
        {

            AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "baue firmware update pakete ...");
            LinkedList<byte[]> dataList = new LinkedList<byte[]>();

            if (updateableFirmwareVersionType == EldaTor.FirmwareVersion.firmwareVersionTypes.Desktop) was_soll_ich_updaten = WasSollIchUpdatenEnum.Desktop;
            if (updateableFirmwareVersionType == EldaTor.FirmwareVersion.firmwareVersionTypes.Font) was_soll_ich_updaten = WasSollIchUpdatenEnum.Font;
            if (updateableFirmwareVersionType == EldaTor.FirmwareVersion.firmwareVersionTypes.Online) was_soll_ich_updaten = WasSollIchUpdatenEnum.Online;
            if (updateableFirmwareVersionType == EldaTor.FirmwareVersion.firmwareVersionTypes.Online2) was_soll_ich_updaten = WasSollIchUpdatenEnum.Online2;
            if (updateableFirmwareVersionType == EldaTor.FirmwareVersion.firmwareVersionTypes.Online3) was_soll_ich_updaten = WasSollIchUpdatenEnum.Online3;
            if (updateableFirmwareVersionType == EldaTor.FirmwareVersion.firmwareVersionTypes.BLYMenuCard) was_soll_ich_updaten = WasSollIchUpdatenEnum.BLY;
            if (updateableFirmwareVersionType == EldaTor.FirmwareVersion.firmwareVersionTypes.FirmwareUpdatedSuccessfullyMessage) was_soll_ich_updaten = WasSollIchUpdatenEnum.SuccessfullyUpdatedMessage;

            // With the kind nothing, the empty list is returned without touching device status or
            // events.
            if (was_soll_ich_updaten != WasSollIchUpdatenEnum.nothing)
            {
                AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "updating: " + was_soll_ich_updaten.ToString());

                int numberofBlocks = 0;
                int targetBlock = 0;

                string fileName = "";
                
                int sum = 0;
                int fileOffset = 0;
                long fileLength = 0;



                // The settings key comes from the device argument, e.g. "updateable_" + its type +
                // "_desktop"; without such a key the default file name stays.
                string deviceType = device.Devicetype.ToString();

                string onlineFilename = @"online.bin";
                string key = "updateable_" + deviceType + "_online";
                if (EldaTor.EldaTor._appSettings.ContainsKey(key))
                    onlineFilename = EldaTor.EldaTor._appSettings[key];

                onlineFilename = Path.Combine(_firmwarePath, onlineFilename);
                string onlinePartFilename = @"online.bin";
                string desktopFilename = @"desktop.bin";

                string blyFileName;
                switch (was_soll_ich_updaten)
                {
                    // BLY allows 1 block, so the size check below rejects files of 8192 bytes or
                    // more. Together with the later BLY check, the accepted size is 600 to 8191
                    // bytes.
                    case WasSollIchUpdatenEnum.BLY:
                        blyFileName = EldaTor.ClassicFWUpdater.BLYFileName;
                        fileName = blyFileName;
                        numberofBlocks = 1; /*1 block*/ 
                        targetBlock = 0x3F000; 
                        AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "Updating BLY");
                        _eldaTorDevice.Status = EldaTor.Device.Stati.bly_updating;

                        EldaTor.LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((EldaTor.DeviceHandheld)_eldaTorDevice, true, false, EldaTor.EldaTor.ShutDownAction.Prevent);
                        break;

                    case WasSollIchUpdatenEnum.Desktop:
                        key = "updateable_" + deviceType + "_desktop";
                        if (EldaTor.EldaTor._appSettings.ContainsKey(key))
                            desktopFilename = EldaTor.EldaTor._appSettings[key];

                        fileName = Path.Combine(_firmwarePath, desktopFilename);
                        // Up to 24 blocks: a file is refused when Length / 4096 exceeds 24, i.e.
                        // from 102400 bytes on.
                        numberofBlocks = 24;
                        targetBlock = 0x8000;
                        AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "Updating desktop");
                        _eldaTorDevice.Status = EldaTor.Device.Stati.desktop_updating;

                        EldaTor.LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((EldaTor.DeviceHandheld)_eldaTorDevice, true, false, EldaTor.EldaTor.ShutDownAction.Prevent);


                        fileOffset = 0;
                        break;

                    case WasSollIchUpdatenEnum.Font:
                        fileName =  _firmwarePath + "/" + EldaTor.FirmwareVersion.getFontFilename(_codepage, _eldaTorDevice.Devicetype);

                        numberofBlocks = 12;
                        targetBlock = 0x14000;
                        AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "Updating FONT");
                        _eldaTorDevice.Status = EldaTor.Device.Stati.fonts_updating;

                        EldaTor.LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((EldaTor.DeviceHandheld)_eldaTorDevice, true, false, EldaTor.EldaTor.ShutDownAction.Prevent);
                        break;

                    case WasSollIchUpdatenEnum.Online:
                        key = "updateable_" + deviceType + "_online";
                        if (EldaTor.EldaTor._appSettings.ContainsKey(key))
                            onlinePartFilename = EldaTor.EldaTor._appSettings[key];


                        fileName = Path.Combine(_firmwarePath, onlinePartFilename);

                        AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "Updating ONLINE Part I");
                        _eldaTorDevice.Status = EldaTor.Device.Stati.online_updating;
                        EldaTor.LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((EldaTor.DeviceHandheld)_eldaTorDevice, true, false, EldaTor.EldaTor.ShutDownAction.Prevent);
                        numberofBlocks = 61;
                        targetBlock = 0x28000;
                        fileOffset = 0;
                        fileLength = 0x20000;
                        break;

                    case WasSollIchUpdatenEnum.Online2:

                        key = "updateable_" + deviceType + "_online";
                        if (EldaTor.EldaTor._appSettings.ContainsKey(key))
                            onlinePartFilename = EldaTor.EldaTor._appSettings[key];

                        fileName = Path.Combine(_firmwarePath, onlinePartFilename);
                        AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "Updating ONLINE Part II");
                        _eldaTorDevice.Status = EldaTor.Device.Stati.online2_updating;
                        EldaTor.LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((EldaTor.DeviceHandheld)_eldaTorDevice, true, false, EldaTor.EldaTor.ShutDownAction.Prevent);
                        numberofBlocks = 61;
                        targetBlock = 0x38000;
                        fileOffset = 0x20000;
                        fileLength = 0xD000;
                        break;

                    case WasSollIchUpdatenEnum.Online3:
                        key = "updateable_" + deviceType + "_online";
                        if (EldaTor.EldaTor._appSettings.ContainsKey(key))
                            onlinePartFilename = EldaTor.EldaTor._appSettings[key];

                        fileName = Path.Combine(_firmwarePath, onlinePartFilename);
                        AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "Updating ONLINE Part III");

                        _eldaTorDevice.Status = EldaTor.Device.Stati.online3_updating;

                        EldaTor.LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((EldaTor.DeviceHandheld)_eldaTorDevice, true, false, EldaTor.EldaTor.ShutDownAction.Prevent);


                        numberofBlocks = 61;
                        targetBlock = 0x20000;
                        fileOffset = 0x2D000;
                        fileLength = 0x10000;
                        break;
                    // Sends only the two-byte message datagram, allows shutdown again and returns
                    // before any file is opened.
                    case WasSollIchUpdatenEnum.SuccessfullyUpdatedMessage:
                        _eldaTorDevice.Status = EldaTor.Device.Stati.successfullyUpdatedMessagebox;
                        EldaTor.LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((EldaTor.DeviceHandheld)_eldaTorDevice, false, false, EldaTor.EldaTor.ShutDownAction.Allow);
                        dataList.AddLast(showFirmwareUpdatedFinishedMessagebox());
                        return dataList;
                    default:
                        // The start event allowing shutdown is raised before the exception leaves
                        // the method.
                        EldaTor.LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((EldaTor.DeviceHandheld)_eldaTorDevice, false, false, EldaTor.EldaTor.ShutDownAction.Allow);
                        throw new Exception("Unbekannter Updatetyp");
                }


                byte[] buffer = new byte[128];
                byte[] dataSend = new byte[0x87];
                // Counts 128-byte chunks; counter * 128 is both the address of the next datagram
                // and the byte total handed to the final write datagram.
                int counter = 0;// "LenSum";
                int b = 0; //"LenSumBytes"
                byte[] zeroTestBytes = new byte[8];
                int zeroBlocks = 0;

                List<byte[]> dataZeros = new List<byte[]>();

                // On a missing file the list is returned empty, while the status and the Prevent
                // start event set in the switch stay as they are.
                if (!File.Exists(fileName))
                {
                    EldaTor.LibManager.EldaTorInstance.FireUploadFileFailedEvent(device, fileName, "Cannot open file: "+fileName+". File does not exist!");
                    return dataList;
                }


                AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "opening: " + fileName);
                BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read));
                if (reader.BaseStream.Length / 4096 > numberofBlocks)
                {
                    EldaTor.LibManager.EldaTorInstance.FireUploadFileFailedEvent(device, fileName, "File: " + fileName + " is too big!"); 
                    reader.Close();
                    return dataList;
                }


                //bly is just checked for size
                if (was_soll_ich_updaten == WasSollIchUpdatenEnum.BLY)
                {
                    if (reader.BaseStream.Length >= 600 && reader.BaseStream.Length <= 4194304)
                    {
                        //fine
                    }
                    else
                    {
                        // This failure event passes null as device, unlike the other file
                        // failures.
                        EldaTor.LibManager.EldaTorInstance.FireUploadFileFailedEvent(null, fileName, "BLY file does not fulfill one of these conditions: 1. Filesize > 600 Bytes and Filesize < 4kBytes");
                        reader.Close();
                        return dataList;
                    }
                }


                // Seeking is done by reading fileOffset bytes. A file shorter than the offset
                // makes this throw, e.g. part II needs at least 0x20000 bytes.
                byte[] seekBuffer = reader.ReadBytes(fileOffset);
                if(seekBuffer.Length != fileOffset)
                {
                    throw new Exception("could not seek forward in file " + fileName + "(" + was_soll_ich_updaten.ToString() + ") ... length: " + seekBuffer.Length + " fileOffset: " + fileOffset);
                }
                ZalmetroLog.log(ZalmetroLog.LogType.FirmewareFileInfo, "skipped: " + fileOffset + " bytes");


                if (was_soll_ich_updaten == WasSollIchUpdatenEnum.BLY)
                {
                    // BLY always sends 32 chunks, exactly 4096 bytes at addresses 0 to 3968. Bytes
                    // past the end of the file are sent and summed as zeros.
                    for (int i = 0; i < 32; i++)
                    {
                        buffer = reader.ReadBytes(128);
                        buffer = padWithZero(buffer, 128);
                        sum = (sum + chk(ref buffer)) % 65536;
                        dataSend = createFirmwareUpdateDatagram(counter * 128, buffer);

                        if (USECOMPRESSION)
                            RLE.compress(dataList, dataSend);
                        else
                            dataList.AddLast(dataSend);
                        counter++;
                    }
                    if (USECOMPRESSION)
                        RLE.flush(dataList);
                }
                else
                {
                    // For desktop and font, fileLength stays 0 from the switch, so the whole file
                    // from offset 0 is read.
                    if (fileLength == 0)
                    {
                        fileLength = reader.BaseStream.Length;
                    }
                    // Stops at file end or at fileOffset + fileLength, e.g. part II reads 0xD000
                    // bytes as 416 chunks. A short final chunk is wrapped as it is and zero-filled
                    // by the 135-byte datagram.
                    while (reader.BaseStream.Position < reader.BaseStream.Length && reader.BaseStream.Position < fileOffset + fileLength)
                    {
                        buffer = reader.ReadBytes(128);

                        sum = (sum + chk(ref buffer)) % 65536;

                        // Addresses count from 0 within the slice, not from fileOffset, so every
                        // part starts at address 0.
                        dataSend = createFirmwareUpdateDatagram(counter * 128, buffer);

                        if (USECOMPRESSION)
                        {
                            RLE.compress(dataList, dataSend);
                        }
                        else
                        {
                            dataList.AddLast(dataSend);
                        }

                        counter++;
                    }
                    // Emits the packet still held in the static RLE buffer. Without this, those
                    // datagrams would stay there and end up in the next build's list instead of
                    // ahead of this build's write datagram.
                    if (USECOMPRESSION)
                        RLE.flush(dataList);
                    ZalmetroLog.log(ZalmetroLog.LogType.FirmewareFileInfo, "wrote until from position: " + reader.BaseStream.Position);
                    ZalmetroLog.log(ZalmetroLog.LogType.FirmewareFileInfo, "fileOffset + fileLength: " + fileOffset + fileLength);
                    ZalmetroLog.log(ZalmetroLog.LogType.FirmewareFileInfo, "zeroBlocks: " + zeroBlocks);
                }
                reader.Close();


                AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "End Checksumme: 0x" + sum.ToString("X"));
                AlroVo.ZalmetroLog.WriteLine("datagramcounter*128:" + (counter * 128));
                AlroVo.ZalmetroLog.WriteLine("bytecounter:" + b);


                // Block count derives from the chunk count, e.g. a 10000-byte desktop file gives
                // 79 chunks, 10112 bytes and 2 blocks after truncation. The write datagram is
                // appended uncompressed after all data.
                dataSend = createFirmwareWriteDatagram(counter * 128, sum, targetBlock);
                dataList.AddLast(dataSend);
            }

            return dataList;
        }

        /// <summary>
        /// When true, datagrams go through RLE instead of being added one by one.
        /// </summary>
        private static bool USECOMPRESSION = true;
        /// <summary>
        /// Packs 135-byte update datagrams by the count of distinct values in their 128-byte
        /// payload, from byte 7 on. One value becomes {1, v}; two become {2, a, b} plus 16 bytes of
        /// 1-bit codes; three or four become {3, a, b, c, d} plus 32 bytes of 2-bit codes. Five to
        /// sixteen become {4}, a 16-byte palette and 64 bytes of 4-bit codes. Encodings collect in
        /// _out behind the first datagram's six header bytes. More than 16 values ends the packet,
        /// and the datagram passes through unchanged.
        /// </summary>
        private class RLE
        {
            /// <summary>
            /// All three fields are static, so every FirmwareUpdate instance and every build share
            /// one pending packet.
            /// </summary>
            private static List<byte> _stat = new List<byte>();
            private static List<byte[]> _out = new List<byte[]>();
            private static byte[] _data;

            static private int bytes(List<byte[]> arr)
            {
                int c = 0;
                foreach (byte[]ba in arr)
                {
                    c += ba.Length;
                }
                return c;
            }

            public static void compress(LinkedList<byte[]> dataList, byte[] data)
            {
                _data = data;
                calc();
                

                // The thresholds 2, 19, 37 and 81 are the encoded sizes for a 128-byte payload (2;
                // 3 + 16; 5 + 32; 1 + 16 + 64). The pending packet is emitted first when adding
                // would pass 128 bytes. The six header bytes are counted once present, and a fresh
                // packet holds at most 6 + 81 = 87 bytes after its first entry, so no packet
                // exceeds 128 bytes.
                switch (_stat.Count)
                {
                    case 1:
                        if( (bytes(_out)+2) > 128)
                        {
                            dataList.AddLast(flush(_out));
                        }
                        method1();
                        break;
                    case 2:
                        if( (bytes(_out)+19) > 128)
                        {
                            dataList.AddLast(flush(_out));
                        }
                        method2();
                        break;
                    case 3:
                    case 4:
                        if( (bytes(_out)+37) > 128)
                        {
                            dataList.AddLast(flush(_out));
                        }
                        method3();
                        break;
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                        if( (bytes(_out)+81) > 128)
                        {
                            dataList.AddLast(flush(_out));
                        }
                        method4();
                        break;
                    // More than 16 distinct values: the pending packet is closed first so order is
                    // kept, then the raw datagram follows.
                    default:
                        if(_out.Count > 0)
                        {
                            dataList.AddLast(flush(_out));                        
                        }
                        dataList.AddLast(_data);
                        return; //too much Stat data
                }
            }
            /// <summary>
            /// Public entry that appends the pending packet, if any; it must follow the last
            /// compress of a build.
            /// </summary>
            public static void flush(LinkedList<byte[]> dataList)
            {
                if(_out.Count > 0)
                {
                    dataList.AddLast(flush(_out)); 
                }
            }

            static private byte[] flush(List<byte[]> list)
            {
                MemoryStream ms = new MemoryStream();
                foreach (byte[] data in list)
                {
                    ms.Write(data, 0, data.Length);
                }
                ms.Flush();
                byte[] outBytes = ms.ToArray();
                list.Clear();
                return outBytes;
            }

            static private void fillHeader()
            {
                // The header is only taken when _out is empty, so a packet carries the ESC,
                // command and address bytes of its first datagram only; byte 6 is never copied.
                if(_out.Count == 0)
                {
                    byte[] header = new byte[6];
                    for (int i = 0; i < 6; i++) header[i] = _data[i];
                    _out.Add(header);
                }
            }

            static private void method2()
            {
                fillHeader();
                _out.Add(new byte[] { 2, _stat[0], _stat[1] });
                List<byte> bitfield = new List<byte>();
                StringBuilder sb = new StringBuilder();
                for (int i = 7; i < _data.Length; i++)
                {
                    // Bits go most significant first, 8 payload bytes per output byte, and 0 marks
                    // the first-seen value, e.g. values 5, 5, 9, 5 give bits 0010.
                    sb.Append(_data[i] == _stat[0] ? "0" : "1");
                    if (sb.Length >= 8)
                    {
                        bitfield.Add(Convert.ToByte(sb.ToString(), 2));
                        sb = new StringBuilder();
                    }
                }
                _out.Add(bitfield.ToArray());
            }

            static private void method3()
            {
                fillHeader();
                byte a = _stat[0];
                byte b = _stat[1];
                byte c = (_stat.Count > 2) ? _stat[2] : (byte)0;
                byte d = (_stat.Count > 3) ? _stat[3] : (byte)0;
                _out.Add(new byte[] { 3, a, b, c, d });

                List<byte> bitfield = new List<byte>();
                StringBuilder sb = new StringBuilder();
                for (int i = 7; i < _data.Length; i++)
                {
                    // With three values d is padded with 0; every value that is not a, b or c is
                    // coded 11, which is d when four values exist.
                    sb.Append(_data[i] == a ? "00" : (_data[i] == b ? "01" : (_data[i] == c ? "10" : "11")));
                    if (sb.Length >= 8)
                    {
                        bitfield.Add(Convert.ToByte(sb.ToString(), 2));
                        sb = new StringBuilder();
                    }
                }
                _out.Add(bitfield.ToArray());
            }

            static private void method4()
            {
                fillHeader();
                byte[] palette = new byte[16];
                for (int i = 0; i < 16; i++)
                {
                    // Unused palette slots hold 0. Since the search takes the first match, a real
                    // 0 listed earlier keeps its own index.
                    palette[i] = (_stat.Count > i) ? _stat[i] : (byte)0;
                }
                _out.Add(new byte[] { 4 });
                _out.Add(palette);
                List<byte> bitfield = new List<byte>();
                StringBuilder sb = new StringBuilder();
                for (int i = 7; i < _data.Length; i++)
                {
                    for(int g=0;g<16;g++)
                    {
                        if(_data[i] == palette[g])
                        {
                            // Each index is written as 4 bits, so two payload bytes fill one
                            // output byte, giving 64 bytes for 128 payload bytes.
                            sb.Append(Convert.ToString(g, 2).PadLeft(4, '0'));
                            break;
                        }
                    }

                    if (sb.Length >= 8)
                    {
                        bitfield.Add(Convert.ToByte(sb.ToString(), 2));
                        sb = new StringBuilder();
                    }
                }
                _out.Add(bitfield.ToArray());
            }

            static private void method1()
            {
                fillHeader();
                // A single repeated value needs only the code 1 and that value.
                _out.Add(new byte[] { 1 , _stat[0]});
            }

            static private void calc()
            {
                
                _stat.Clear();
                // Lists distinct payload values in order of first appearance, which fixes the
                // codes the encoders assign.
                for (int i = 7; i < _data.Length; i++)
                {
                    if (!_stat.Contains(_data[i])) _stat.Add(_data[i]);
                }
            }
        }
    }
}
