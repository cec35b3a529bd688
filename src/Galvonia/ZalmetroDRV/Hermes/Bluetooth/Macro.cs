/*
 * Stores a macro's command blocks as a file on the device file system. The macro holds a command
 * source of type CMD_TYPE, exposed through interface CMD_TYPE_IF. Write puts every block's raw
 * bytes behind a fixed header into a file named after the macro id. BeltPrinterMacro fixes both
 * type arguments for belt printer commands.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    class Macro<CMD_TYPE, CMD_TYPE_IF> : IMacro<CMD_TYPE_IF> where CMD_TYPE : ICommandBlockSource, CMD_TYPE_IF
    {
        private ISol _device;
        private FileIOService _service;
        internal Macro (ISol device)
        {
            _device = device;
            _service = _device.FileIO as FileIOService;
        }
        private CMD_TYPE _commands;
        public CMD_TYPE_IF Commands
        {
            get { return (CMD_TYPE_IF)_commands; }
            set { _commands = (CMD_TYPE)value; }
        }
        /// <summary>
        /// Writes the created macro to the sol file system. 
        /// </summary>
        public void Write(int macroId)
        {
            // The range 0..65535 keeps the id within the four hex digits of the file name. With no
            // command blocks the method returns before opening anything, so no file is touched.
            if (macroId < 0 || macroId > 65535)
                throw new Exception(string.Format("macroId out of range:{0}", macroId));
            IList<ICommandBlock> commandBlocks = _commands.CommandBlocks;
            if (commandBlocks.Count == 0)
                return;
            // For macroId 300 the name is data/printer/012C.
            string fileName = string.Format(@"data/printer/" + macroId.ToString("X4"), macroId);
            // The using block disposes the file even when building or writing the data throws.
            using (GALVONIA.ZalmetroDRV.Hermes.FileIO.IFile hermesFile = _device.FileIO.OpenFile(fileName, OpenFileMode.WriteErase))
            {
                List<byte> fileData = new List<byte>();
                byte[] beltPrinterHeader = new byte[]{0x3A, 0x29, 0xA3,0xC5,0x01};
                fileData.AddRange(beltPrinterHeader);
                foreach (ICommandBlock commandBlock in commandBlocks)
                {
                    fileData.AddRange(commandBlock.RawData);
                }
                hermesFile.Write(fileData);
            }
        }
    }
    /// <summary>
    /// This is really a BeltPrinter Macro. Cause Sol File macros are only used for BeltPrinter.
    /// </summary>
    class BeltPrinterMacro : Macro<BeltPrinterMacroCommands, IBeltPrinterCommands>, IBeltPrinterMacro
    {
        /// <summary>
        /// The constructor is internal, use Sol Accessor to create one
        /// </summary>
        internal BeltPrinterMacro(ISol device) :base(device)
        { }
    }

}
