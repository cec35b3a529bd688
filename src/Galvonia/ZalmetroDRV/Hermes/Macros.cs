/*
 * Builds macro-service commands for a device and queues them through the service base. Each
 * command is an opcode byte followed by either a resource path or a 16-bit ID. Run and load
 * requests are queued between two SaveCommandBlocks calls on the device, keeping them apart from
 * commands queued before and after.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Devices.Hermes;


namespace GALVONIA.ZalmetroDRV.Hermes
{
	/// <summary>
	/// This class implements the Macros Interface
	/// </summary>
	internal class Macros : ServiceBase, IMacros
	{
        public Macros( IHermesDevice target ) : base( target, HermesService.MACROS )
        {
        }

        /// <summary>
        /// Opcode 0x01, then the path as encoded by CommandBlock.AddPath.
        /// </summary>
        public void SetMacroResourcePath(string path)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)0x01); // SET_RESOURCE_PATH

            CommandBlock.AddPath(data, path);
            AddCommand(data);
        }

        public void SetPrinterMacroResourcePath(string path)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)0x05);

            CommandBlock.AddPath(data, path);
            AddCommand(data);
        }

        /// <summary>
        /// IDs outside 0 to 0xFFFF are rejected because the ID is written as an unsigned short into
        /// bytes 1 and 2 of the 3-byte command.
        /// </summary>
        public void RunMacro(int macroID)
        {
            if (macroID > 0xFFFF || macroID < 0)
                throw new ArgumentOutOfRangeException("macroID", "Macro IDs must have a range of 0 to 0xFFFF.");

            ((HermesDevice)Device).SaveCommandBlocks();

            byte[] data = new byte[3];
            data[0] = 0x02; // RUN_MACRO

            CommandBlock.SetShort((ushort)macroID, data, 1);
            AddCommand(data);


            ((HermesDevice)Device).SaveCommandBlocks();
        }

        /// <summary>
        /// Same 3-byte layout and bracketing as RunMacro, with opcode 0x06.
        /// </summary>
        public void RunPrinterMacro(int macroID)
        {
            if (macroID > 0xFFFF || macroID < 0)
                throw new ArgumentOutOfRangeException("macroID", "Printer Macro IDs must have a range of 0 to 0xFFFF.");

            ((HermesDevice)Device).SaveCommandBlocks();

            byte[] data = new byte[3];
            data[0] = 0x06;

            CommandBlock.SetShort((ushort)macroID, data, 1);
            AddCommand(data);


            ((HermesDevice)Device).SaveCommandBlocks();
        }

        public void SetFormResourcePath(string path)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)0x03); // SET_FORM_RESOURCE_PATH

            CommandBlock.AddPath(data, path);
            AddCommand(data);
        }

        /// <summary>
        /// Same 3-byte layout with opcode 0x04 and the form ID in bytes 1 and 2.
        /// </summary>
        public void LoadForm(int formID)
        {
            if (formID > 0xFFFF || formID < 0)
                throw new ArgumentOutOfRangeException("macroID", "Macro IDs must have a range of 0 to 0xFFFF.");

            ((HermesDevice)Device).SaveCommandBlocks();

            byte[] data = new byte[3];
            data[0] = 0x04; // LOAD_FORM

            CommandBlock.SetShort((ushort)formID, data, 1);
            AddCommand(data);

            ((HermesDevice)Device).SaveCommandBlocks();
        }


    }//class Macros
}
