/*
 * Turns a 1-bit bitmap file into one printer command byte array per row, for a belt printer
 * attached to a Max or Leo2 device, and maps numeric status codes to user-facing text. DefineImage
 * first checks through the command set that a belt printer is assigned. CheckBeltprinterImage then
 * reads the file via GetBytesFromFile and validates its header fields, and rows are encoded only
 * when no check failed. Violations are gathered into a list that GetLANSAVANErrorText joins into
 * one message, so an empty string means success. GetBluetoothErrorText works on its own and
 * translates status codes into messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using AlroVo;

namespace EldaTor.States
{
    class ClassicBluetoothHelper
    {
        /// <summary>
        /// Selects which command interface DefineImage casts the constructor's cmds object to; cmds
        /// must implement the interface matching this value or the cast throws.
        /// </summary>
        internal enum BluetoothDeviceType
        {
            Max = 0, Leo2
        }

        /// <summary>
        /// Negative codes name the individual checks that failed; several can be reported at once
        /// because the checks append to a list rather than stopping at the first failure.
        /// </summary>
        internal enum DefineImageResult : int
        {
            NONE = 0,
            WIDTH_VIOLATION = -1,
            PRINTER_NOT_ASSIGNED = -2,
            IMAGE_ACCESS = -3,
            ERROR = -4,
            BIT_PER_PIXEL = -5,
            HEIGHT_VIOLATION = -6
        }
        /// <summary>
        /// Status code that GetBluetoothErrorText reports as a user abort.
        /// </summary>
        internal const int BluetoothCodeUserAbort = 0x10;

        private BluetoothDeviceType deviceType;
        private GALVONIA.ZalmetroDRV.OMCmdSequences.ICommands cmds = null;

        public ClassicBluetoothHelper(BluetoothDeviceType deviceType, GALVONIA.ZalmetroDRV.OMCmdSequences.ICommands cmds)
        {
            this.deviceType = deviceType;
            this.cmds = cmds;
        }

        /// <summary>
        /// Loads the file and reads little-endian header fields at fixed offsets, returning them
        /// through the ref parameters. Files shorter than 0x3a bytes stop early with IMAGE_ACCESS,
        /// because the palette word at 0x36..0x39 is the last thing read. Otherwise the width,
        /// height and bit-depth checks all run and each adds its own code, so one call can report
        /// several problems.
        /// </summary>
        private List<DefineImageResult> CheckBeltprinterImage(String path, ref Byte[] fImage, ref int width, ref int height, ref int offset, ref uint palett1)
        {
            List<DefineImageResult> result = new List<DefineImageResult>();

            fImage = GetBytesFromFile(path);
            if (fImage == null || fImage.Length < 0x3a)
            {
                result.Add(DefineImageResult.IMAGE_ACCESS);
                return result;
            }
            // Two-byte little-endian value; for example, bytes 0x80 and 0x01 give 0x180 = 384, the
            // largest width accepted.
            width = fImage[0x12] + (fImage[0x13] * 0x100);
            if (width > 384)
            {
                result.Add(DefineImageResult.WIDTH_VIOLATION);
            }
            height = fImage[0x16] + (0x100 * fImage[0x17]);
            if (height > 255)
            {
                result.Add(DefineImageResult.HEIGHT_VIOLATION);
            }
            offset = fImage[10];
            int bitsPerPixel = (fImage[0x1d] << 0x10) + fImage[0x1c];
            if (bitsPerPixel != 1)
            {
                result.Add(DefineImageResult.BIT_PER_PIXEL);
            }
            // First palette entry as a 32-bit little-endian value; DefineImage inverts every pixel
            // byte when it is zero.
            palett1 = fImage[0x36] + ((uint)fImage[0x37] << 8) + ((uint)fImage[0x38] << 0x10) + ((uint)fImage[0x39] << 0x18);
            return result;
        }


        /// <summary>
        /// Fills commands with one byte array per image row, stored under slot nr, and returns the
        /// joined error text, which is empty when every check passed. commands is cleared first, so
        /// it comes back empty on any error.
        /// </summary>
        public String DefineImage(byte nr, String path, ref List<Byte[]> commands)
        {
            ZalmetroLog.WriteLine("DefineImage(" + nr + ", " + path + ", ref commands)");
            commands.Clear();
            List<DefineImageResult> errorResult = new List<DefineImageResult>();
            // Casting cmds by deviceType requires cmds to implement the matching interface; when
            // no belt printer is assigned, the file is never read.
            if (((deviceType == BluetoothDeviceType.Max) && (((GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IMaxCommands)cmds).BeltPrinter == null)) ||
                ((deviceType == BluetoothDeviceType.Leo2) && (((GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.ILeo2Commands)cmds).BeltPrinter == null)))
            {
                ZalmetroLog.WriteLine("Device has no beltprinter assigned");
                errorResult.Add(DefineImageResult.PRINTER_NOT_ASSIGNED);
            }
            else
            {

                byte[] fImage = new byte[0];
                int width = 0, height = 0, offset = 0;
                uint palett1 = 0;
                errorResult = CheckBeltprinterImage(path, ref fImage, ref width, ref height, ref offset, ref palett1);
                if (errorResult.Count == 0)
                {
                    // Widths that are not a multiple of 8 are rounded up to whole bytes, and
                    // stopMask keeps only the real pixels in the last byte. Example: width 100
                    // gives t = 4, a padded width of 104 and stopMask = ~0x0F = 0xF0, so the four
                    // padding bits are cleared.
                    byte stopMask = 0xff;
                    int t = width % 8;
                    if (t > 0)
                    {
                        width = ((width / 8) * 8) + 8;
                        stopMask = (byte)~((1 << (8 - t)) - 1);
                    }
                    // Stored rows are padded to a multiple of 4 bytes. Width 104 gives 104/32 = 3
                    // with a remainder, so 4 words and a rawWidth of 16 bytes per stored row.
                    int rawWidth = width / 32;
                    if ((width % 32) != 0)
                        rawWidth += 1;
                    rawWidth *= 4;
                    // height fits one byte because heights over 255 were rejected, so the high
                    // byte h1 stays 0; w0 and w1 split the padded width, for example 384 into 0x80
                    // and 0x01.
                    byte h0 = (byte)height;
                    byte h1 = 0;
                    byte w0 = (byte)(width & 0xff);
                    byte w1 = (byte)((width & 0xff00) >> 8);

                    // ind0 runs from 1 to height and is sent as the row number; the fixed header
                    // bytes are followed by the image slot, the width and the height.
                    for (int ind0 = 1; ind0 <= height; ind0++)
                    {
                        List<byte> command = new List<byte>();
                        command.Add(0x1b);
                        command.Add(0xff - 0x50);
                        command.Add(6);
                        command.Add(0);
                        command.Add(h0);
                        command.Add((byte)ind0);
                        command.Add(nr);
                        command.Add(w0);
                        command.Add(w1);
                        command.Add(h0);
                        command.Add(h1);
                        for (int ind1 = 0; ind1 < (width / 8); ind1++)
                        {
                            // Rows are read from the end of the pixel data backwards, so row 1
                            // comes from stored row height-1 and the last command from stored row
                            // 0. With height 50 and rawWidth 16, row 1 starts at offset + 784.
                            int adr = offset + ((height - ind0) * rawWidth) + ind1;
                            byte byteData = fImage[adr];
                            // When the first palette entry is zero, each pixel byte is inverted;
                            // this happens before the stop mask is applied, so the padding bits
                            // still end up cleared.
                            if (palett1 == 0)
                                byteData ^= 0xff;
                            if (ind1 == ((width / 8) - 1))     //last byte
                                byteData &= stopMask;
                            command.Add(byteData);
                        }
                        // Byte 3 is overwritten with the length of everything after the first four
                        // bytes. For width 104 that is 11 header bytes plus 13 data bytes, 24 in
                        // all, so byte 3 becomes 20.
                        command[3] = (byte)(command.Count - 4);
                        commands.Add(command.ToArray());
                    }
                }
            }
            ZalmetroLog.WriteLine("returns " + errorResult.Count + " errors");
            // Errors are turned into text only here, so the return value is empty whenever
            // errorResult is empty.
            return GetLANSAVANErrorText(errorResult, path);
        }

        /// <summary>
        /// Reads the whole file into one array sized by the stream length; the finally block closes
        /// the stream whether or not the read succeeds.
        /// </summary>
        private byte[] GetBytesFromFile(String fullFilePath)
        {
            FileStream fs = File.OpenRead(fullFilePath);
            try
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                fs.Close();
                return bytes;
            }
            finally
            {
                fs.Close();
            }
        }

        /// <summary>
        /// Builds one line per error code, in list order; NONE and any unlisted value add nothing.
        /// The size limits in the texts match the 384 and 255 checks in CheckBeltprinterImage.
        /// </summary>
        private String GetLANSAVANErrorText(List<DefineImageResult> errors, String path)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DefineImageResult error in errors)
            {
                switch (error)
                {
                    case DefineImageResult.BIT_PER_PIXEL:
                        sb.AppendLine("Pixel-format is not 1 bit per pixel. ");
                        break;
                    case DefineImageResult.ERROR:
                        sb.AppendLine(String.Format("Error parsing image {0}", path));
                        break;
                    case DefineImageResult.HEIGHT_VIOLATION:
                        sb.AppendLine(String.Format("Height is > {0}. ", 255));
                        break;
                    case DefineImageResult.IMAGE_ACCESS:
                        sb.AppendLine(String.Format("Could not access file <{0}>. ", path));
                        break;
                    case DefineImageResult.PRINTER_NOT_ASSIGNED:
                        sb.AppendLine("Device has no bluetooth.");
                        break;
                    case DefineImageResult.WIDTH_VIOLATION:
                        sb.AppendLine(String.Format("Width is > {0}.", 384));
                        break;
                    default:
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Codes 0 to 3 and BluetoothCodeUserAbort are matched first. Every other value falls into
        /// the nested switch, where 0x20, 0x21 and the 0xFE01..0xFE10 values have their own text,
        /// and anything else, such as 0x11 or 0xFE09, gets the generic printer-data message.
        /// </summary>
        public String GetBluetoothErrorText(int errorCode)
        {
            String error = " Bluetooth-Error";
            switch (errorCode)
            {
                case 0:
                    error = "Cannot send dat to printer. (Repeat, run setup if this error occurs more than 2 times.)";
                    break;
                case 1:
                    error = "No default printer stored. (Run setup.)";
                    break;
                case 2:
                    error = "Default printer not found (powered off or outside range). (Check printer, turn printer off on.)";
                    break;
                case 3:
                    error = "Initialization of LMX9820A missing. (Run setup.)";
                    break;
                case BluetoothCodeUserAbort:
                    error = " User abort.";
                    break;
                default:
                    switch (errorCode)
                    {
                        case 0x20:
                            error = "Atmega162V reset occurred. (Repeat printing.)";
                            break;
                        case 0x21:
                            error = "BT module error. (Repeat printing, run setup if this error occures more than 2 times.)";
                            break;
                        case 0xFE01:
                            error = "Cover of printer is open. (Close cover, repeat.)";
                            break;
                        case 0xFE02:
                            error = "Printer out of paper. (Add paper, repeat.)";
                            break;
                        case 0xFE03:
                            error = "Start marker of paper could not be found. (Check paper, repeat.)";
                            break;
                        case 0xFE04:
                            error = "Thermal head, temperature abnormal. (Repeat after timeout.)";
                            break;
                        case 0xFE05:
                            error = "Memory of printer abnormal. (Turn printer off on.)";
                            break;
                        case 0xFE06:
                            error = "Low battery. (Replace battery.)";
                            break;
                        case 0xFE07:
                            error = "Other printer abnormality. (Turn printer off on.)";
                            break;
                        case 0xFE08:
                            error = "MCU abnormality detected. (Turn printer off on.)";
                            break;
                        case 0xFE10:
                            error = "Response from printer missing. (Turn printer off on.)";
                            break;
                        default:
                            error = "Printer data problems.  (Repeat, run setup if this error occurs more than 2 times.)";
                            break;
                    }
                    break;
            }
            return error;
        }
    }
}
