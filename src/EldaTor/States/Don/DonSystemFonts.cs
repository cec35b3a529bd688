using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using LANSAVAN.Customers.Galvonia.Helpers;

namespace EldaTor.States.Don
{
	/// <summary>
	/// Summary description for DonSystemFonts.
	/// </summary>
    abstract internal class DonSystemFonts : DonSCState
    {
        private Menu _menu = new Menu();

        protected DonSystemFonts(Device dev) : base(dev)
        {
        }

        /// <summary>
        /// Draws a 16-column grid of characters. Font 0 shows 256 characters on 8-pixel rows; font
        /// 1 shows 128 on 12-pixel rows, starting at charOffset.
        /// </summary>
        protected void SystemFont(int fontnumber, int charOffset)
        {
            if (fontnumber == 0)
            {
                _menu.header(Commands, "Font #0 (6x8)");
            }
            else
            {
                _menu.header(Commands, "Font #1 (8x14)");
            }

            _eldaTorDevice.IDevice.Transmit();

            Commands.Locate(105, 3, Orientation.Graphic);
            Commands.TouchButton(">>", 103, true);

            Commands.SelectFont(fontnumber);

            int xs = 20;
            int ys = 20;
            if (fontnumber == 1)
            {
                xs = 15;
                ys = 20;
            }

            int nchars = 256;
            if (fontnumber == 1)
                nchars = 128;

            for (int chr = 0; chr < nchars; chr++)
            {
                int col = chr%16;
                int row = chr/16;

                if(fontnumber == 0)
                {
                    Commands.Locate(xs + col * 8, ys + row*8, Orientation.Graphic);
                }
                else
                {
                    Commands.Locate(xs + col * 8, ys + row*12, Orientation.Graphic);
                }

                // These codes are skipped and left blank in the grid, though the cursor is still
                // positioned.
                if (chr == 27 || chr == 13 || chr == 28 || chr == 29 || chr == 30 || chr == 31)
                    continue;

                Commands.PrintText(clsVB.Chr(charOffset + chr));
            }
            _menu.incLine(Commands, 2);

            if (fontnumber == 1)
            {
                Commands.Locate(35, 140, Orientation.Graphic);
                Commands.SelectFont(0);
                // Font 1 is shown in two halves; e.g. offset 128 prints "characters 128  to 255".
                Commands.PrintText("characters " + charOffset.ToString() + "  to " + (charOffset + 127).ToString());
            }

            Commands.TouchEnable();

            _eldaTorDevice.IDevice.Transmit();

            // Asks for a string reply so a ">>" press (103) can be handled; other codes are
            // ignored.
            Commands.GetString();
            _eldaTorDevice.IDevice.Transmit();
        }
    }

    internal class DonSystemFontsPage1 : DonSystemFonts
    {
        public DonSystemFontsPage1(Device dev) : base(dev)
        {
        }

        override protected void On_Load(object sender, EventArgs e)
        {
            this.SystemFont(0, 0);
        }

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                if (e.Telegram.Data.RawData.Length > 2)
                {
                    switch (e.Telegram.Data.RawData[2])
                    {
                        case 103: // Next
                        {
                            IOMState state = new DonSystemFontsPage2(_eldaTorDevice);
                            state.Execute(this);
                        }
                        break;
                    }
                }
            }
        }
    }

    internal class DonSystemFontsPage2 : DonSystemFonts
    {
        public DonSystemFontsPage2(Device dev) : base(dev)
        {
        }

        override protected void On_Load(object sender, EventArgs e)
        {
            this.SystemFont(1, 0);
        }

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                if (e.Telegram.Data.RawData.Length > 2)
                {
                    switch (e.Telegram.Data.RawData[2])
                    {
                        case 103: // Next
                        {
                            IOMState state = new DonSystemFontsPage3(_eldaTorDevice);
                            state.Execute(this);
                        }
                        break;
                    }
                }
            }
        }
    }

    internal class DonSystemFontsPage3 : DonSystemFonts
    {
        public DonSystemFontsPage3(Device dev) : base(dev)
        {
        }

        override protected void On_Load(object sender, EventArgs e)
        {
            // Second half of font 1, codes 128 to 255. ">>" goes back to DonHome.
            this.SystemFont(1, 128);
        }

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                if (e.Telegram.Data.RawData.Length > 2)
                {
                    switch (e.Telegram.Data.RawData[2])
                    {
                        case 103: // Next
                        {
                            IOMState state = new DonHome(_eldaTorDevice);
                            state.Execute(this);
                        }
                        break;
                    }
                }
            }
        }
    }
}
