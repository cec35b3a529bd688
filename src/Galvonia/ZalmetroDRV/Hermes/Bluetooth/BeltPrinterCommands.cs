using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.Hermes.Basic;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;


namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Klasse, die es ermöglicht Kommandos an den Bondrucker zu versenden.
    /// Da der Bondruckwagen eine maximale Länge der Befehle von 231 besitzt
    /// </summary>
    internal class BeltPrinterCommands : ICommandBlockSource, IBeltPrinterCommands
    {
        /// <summary>
        /// Upper bound for the printer bytes packed into one OMBT command; the two-byte header
        /// added on finalize is not counted.
        /// </summary>
        const int MAX_PRINTER_COMMANDS_LENGTH = 231;
        const int MAX_NUMBER_TABS = 10;
        int _targetId;

        /// <summary>
        /// Release allocated resources by this object.
        /// </summary>
        internal void Close()
        {
            _ombtCommands.Close();
        }

        /// <summary>
        /// Collects printer commands into OMBT commands; consecutive commands share one payload
        /// until adding the next would exceed 231 bytes.
        /// </summary>
        class OmBtCommands
        {
            bool _closed = false;
            ICommandList _commandList = ProtocolFactory.CreateCommandList();
            List<byte> _currentCommand = new List<byte>();

            public OmBtCommands()
            {
            }
            internal void FinalizeCurrentCommand()
            {
                if (_currentCommand.Count > 0)
                {
                    // Adds the header in front: prefix 1, then the length. E.g. a 3-byte payload
                    // {9, mode, d} becomes {1, 3, 9, mode, d}; with payloads up to 231 bytes the
                    // length always fits in one byte.
                    _currentCommand.Insert(0, (byte)_currentCommand.Count);
                    _currentCommand.Insert(0, 1); // OMBT command prefix
                    _commandList.Add(ProtocolFactory.CreateCommand(_currentCommand));
                    _currentCommand = new List<byte>();
                }
            }

            internal bool Empty
            {
                get { return _commandList.Count == 0 && _currentCommand.Count ==0; }
            }

            internal void AddPrinterCommand(List<byte> printerCommand)
            {
                if (_closed)
                    throw new InvalidOperationException("Job already closed");

                if (printerCommand.Count > 0xFF)
                    throw new ArgumentException("Printer command exceeds 255 bytes", "printerCommand");
                // A single printer command is never split, so one longer than 231 bytes still
                // produces an oversized OMBT command on its own.
                if (_currentCommand.Count + printerCommand.Count > MAX_PRINTER_COMMANDS_LENGTH)
                    FinalizeCurrentCommand();

                _currentCommand.AddRange(printerCommand);
            }

            internal void Clear()
            {
                // Only finished commands are removed; bytes still in the current command stay.
                _commandList.Clear();
            }

            internal ICommandList CommandList
            {
                get
                {
                    // Reading the list closes the current command, so later printer commands start
                    // a new OMBT command.
                    if (_currentCommand.Count > 0)
                        FinalizeCurrentCommand();
                    return _commandList;
                }
            }

            internal void Close()
            {
                // After closing, adding a printer command throws, while already queued commands
                // can still be read.
                _closed = true;
            }
        }

        OmBtCommands _ombtCommands = new OmBtCommands();


        IList<ICommandBlock> _commandBlocks = new List<ICommandBlock>();

        internal BeltPrinterCommands(int targetId)
        {
            _targetId = targetId;
        }

        internal void ClearBuffer()
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.ClearBuffer());
        }

        //127:=AEFL The AEFL-command moves the marker status out of the printer by a defined number of lines (for tearing off - this function needs to be supported by the marker control)
        /// <summary>
        /// The 'Marker feed'-directive causes the control for the marker unit to move the marker status out by a defined number of lines (16 major ticks = 1 line)
        /// This function depends on the support by the marker controller
        /// </summary>
        /// <param name="distance">Number of lines</param>
        public void MarkerFeed(byte distance)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.MarkerFeed(distance));
        }

        //27=PFD The PFD-command (Paper Feed Distance) advances the marker by the defined number of major ticks (major ticks are groups of 16 dots, i.e. 1 line).
        /// <summary>
        /// The 'Paper feed'-directive causes the marker to be advanced by a defined number of major ticks (major ticks are groups of 16 dots, i.e. 1 line)
        /// </summary>
        /// <remarks>Before the actual paper feed, the buffered print jobs will be printed out. With only the first 2 print modes, it is not necessary to output the print job.</remarks>
        /// <param name="distance">Number of major ticks</param>
        public void PaperFeed(short distance)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PaperFeed(distance));
        }

        //9=MDE(Mode/Distance) The MDE-command defines the mode of the printer gauge as well as the distance, which needs to be available in the data buffer for the continued print job.
        //(physical distance n reduced by distance d). The printer gauge will not change the pint mode until the buffered print job has been completely printed out!
        /// <summary>
        /// The 'Print Mode Setup'-directive defines the mode of the printer gauge as well as the distance, which needs to be available in the data buffer for the continued print job.
        /// (Typical value 200-300)
        /// (physical distance n reduced by distance d). The printer gauge will not change the printg mode until the buffered print job has been completely printed out!
        /// </summary>
        /// <param name="mode">Specifies the print mode</param>
        /// <param name="distance">Specifies the distance for buffering (typical value is 200-300)</param>
        public void PrintModeSetup(PrintMode mode, byte distance)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PrintModeSetup( mode, distance));
        }

        //2=PRT The PRT-command triggers printing of the buffered data!
        /// <summary>
        /// Triggers the printing command for the belt printer
        /// </summary>
        public void PrintOutJob()
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PrintOutJob()); 
        }

        /// <summary>
        /// The PSI command initiates printing of an image in the printer's non-volatile memory.
        /// The values for the pixel distance correspond to the size of the print head. Positioning this is similar to the logic for the 'print text'-function - 
        /// before the instruction is executed, the print-out of the buffered print jobs is triggered.<br/>
        /// Note: The image must have the size 480 x 800 pixel (48 x 80 mm) in 1-Bit-Format - Raster OP code: SRCCOPY
        /// </summary>
        /// <param name="xPos">Horizontal pixel distance</param>
        /// <param name="yPos">Vertical pixel distance</param>
        /// <param name="imageNo">Image number 1 or 2, CF. DBI</param>
        public void PrintStoredImage(short xPos, short yPos, int imageNo)
        {
            // The printer stores only images 1 and 2, so other numbers are rejected before
            // anything is queued.
            if ( imageNo < 1 || imageNo > 2 )
                throw new ArgumentException("Image-numbers may be only 1 or 2!", "imageNo");

            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PrintStoredImage(xPos, yPos, imageNo));
        }

        //3=PTX With this command, data is serially transmitted from the computer. This instruction is not executed right away, but instead it is buffered in the printer. 
        //As long as the data sent is fully printed out at the end of the line, a line feed will be automatically executed. Automatic line feed control must not be turned off. 
        //Graphics sent this way must not span several lines, which in turn will create issues for many similar and related instructions.
        /// <summary>
        /// This instruction transmits data serially from the computer. This instruction is not immediately executed, but instead it is buffered in the printer.
        /// As long as the data sent is fully printed out at the end of the line, a linefeed will be automatically executed.
        /// Automatic linefeed control must not be turned off.
        /// Graphics sent this way must not span several lines, which in turn will create issues for many similar and related instructions
        /// </summary>
        /// <param name="text">Text to write</param>
        public void PrintText(string text)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PrintText(text));
        }

        //5=SBR The SBR-command selects a font and determines its size and orientation on the paper.
        /// <param name="xPos">Horizontal pixel distance</param>
        /// <param name="yPos">Vertical pixel distance</param>
        /// <param name="width">Font width</param>
        /// <param name="height">Font height</param>
        /// <param name="fontType">font type - <b>Value will be ignored, only present for backward compatibility</b></param>
        /// <param name="rotation">Defines clockwise rotation of the font</param>
        /// <param name="spacing">Defines the spacing in points between the each character</param>
        [Obsolete("Parameter <fontType> is ignored!")]
        public void SelectFont(short xPos, short yPos, BeltPrinterFontSize width, BeltPrinterFontSize height, BeltPrinterFontType fontType, BeltPrinterFontRotation rotation, byte spacing)
        {
            // The fontType argument is ignored; NormalSizeExternalCharacters is always sent.
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.SelectFont(xPos, yPos, width, height, BeltPrinterFontType.NormalSizeExternalCharacters, rotation, spacing)); 

        }

        /// <summary>
        /// See description of overloaded function above
        /// </summary>
        public void SelectFont(short xPos, short yPos, BeltPrinterFontSize width, BeltPrinterFontSize height, BeltPrinterFontRotation rotation, byte spacing)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.SelectFont(xPos, yPos, width, height, BeltPrinterFontType.NormalSizeExternalCharacters, rotation, spacing));
        }
        /// <summary>
        /// Turns the release directive on or off
        /// If set to ON, the printer unit is shut down after two minutes. When set to OFF, the printer unit is not shut down and the residual power in the saved settings is: insufficient. 
        /// In the default setting released is activated. Not released feature should be deactivated before the battery is replaced. 
        /// </summary>
        ///<param name="on">If set to true ON otherwise OFF</param>
        public void SetBTLinkReleaseTimeout(bool on)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.SetBTLinkReleaseTimeout(on));
        }

        /// <summary>
        /// SET_TABS
        /// Define the position of the horizontal tabs. The values need to be dotlines divided by 8. They need to be ascending.
        /// A values below 30 (corresponds to 3.75 dot lines) result in an immediate jump to the next value.
        /// Maximum of 10 tabs can be entered -> OMButil filters the extra values!
        /// </summary>
        /// <param name="tabs">Array of bytes defining the horizontal tabs</param>
        public void SetTabs(byte[] tabs)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.SetTabs(tabs));
        }

        /// <summary>
        /// This command sets the code type (255=output of 'data' and 'dnn' without conversion, 175/176 output convertion from EBCDIC to IBM-pc, or IBM-pc respective).
        /// </summary>
        /// <param name="codepage">codepage to use</param>
        public void SetCodepage(BeltPrinterCodepage codepage)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.SetCodepage(codepage));
        }

        /// <summary>
        /// Use this command to store a bitmap into permanent storage of the belt printer.
        /// </summary>
        /// <param name="imageNo">Image to send (1 or 2).</param>
        /// <remarks>This command is only allowed in the belt printer macro!</remarks>
        public void DownloadBitmapImage(int imageNo)
        {
            if (imageNo < 1 || imageNo > 2)
                throw new ArgumentException("Image-numbers may be only 1 or 2!", "imageNo");

            // Remote file lookup is zero-based, hence imageNo minus one.
            string remoteFile = FileIOService.GetRemoteFileForBeltprinterImageIndex(imageNo-1);
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.DownloadBitmapImage(remoteFile, imageNo));
        }

        public void RunMacro(int id)
        {
            // Queued printer commands are turned into blocks first so the macro call comes after
            // them in _commandBlocks.
            this._ombtCommands.FinalizeCurrentCommand();
            this.CreatePrinterCommandBlocks();
            List<byte> cmdData = new List<byte>();

            cmdData.Add(6);
            // The id is cast to ushort; values outside 0 to 65535 wrap silently.
            CommandBlock.AddShort((ushort)id, cmdData);

            ICommandList list2 = ProtocolFactory.CreateCommandList();
            list2.Add(ProtocolFactory.CreateCommand(cmdData));

            // The macro call goes to the MACROS service at target 0, not to the printer id.
            _commandBlocks.Add(new CommandBlock(HermesService.MACROS, 0, list2));
        }

        internal void CreatePrinterCommandBlocks()
        {
            // Each OMBT command gets its own Bluetooth block addressed to this printer's target
            // id.
            foreach (ICommand cmd in _ombtCommands.CommandList)
            {
                ICommandList list = new  CommandListImpl();
                list.Add( cmd);
                _commandBlocks.Add(new CommandBlock( HermesService.BLUETOOTH, _targetId,list) );
            }
            // Clearing after copying prevents the same commands from being added twice on the next
            // call.
            _ombtCommands.CommandList.Clear();
        }

        /// <summary>
        /// Within the 'CommandBlock' this method is used to get the required data
        /// </summary>
        public IList<ICommandBlock> CommandBlocks
        {
            get 
            {
                // Each read moves pending commands into _commandBlocks, which is never cleared, so
                // blocks accumulate across reads.
                _ombtCommands.FinalizeCurrentCommand();
                CreatePrinterCommandBlocks();
                return _commandBlocks;
            }
        }
    }

    internal class BeltPrinterMacroCommands : BeltPrinterCommands
    {
        internal BeltPrinterMacroCommands(int targetId) : base(targetId) { }
    }
}
