using System;
using System.Text;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using LANSAVAN.Customers.Galvonia.Helpers;

namespace EldaTor.States.Max
{
    abstract class MaxSystemFonts : MaxSCState
    {
        private Menu _menu = new Menu();

        protected MaxSystemFonts(Device dev) : base(dev)
        {
		}

		/// <summary>
		/// Draws a 16-column grid of one font with a "&gt;&gt;" button (id 103) to page on. Font 0
		/// shows 256 characters on an 8-pixel pitch; font 1 shows 128 characters from charOffset
		/// with 12-pixel rows.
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
           
            // The header is sent by itself before the grid is queued.
            Device.Transmit();

            Commands.Locate(105, 3, Orientation.Graphic);
            Commands.TouchButton(">>", 103, true);
            Commands.SelectFont(fontnumber);
            
            int bx = 20,
                b = 20;
            
            if (fontnumber == 1)
            {
                bx = 15;
                b = 20;
            }

            int n = 256;            

            if (fontnumber == 1)
                n = 128;

			for (int i = 0; i < n; i ++)
			{
                // This gives a 16 by 16 layout for font 0. For example, i of 35 goes to column 3,
                // row 2.
                int x = i % 16;
                int y = i / 16;
                if (fontnumber == 0)
                {
                    Commands.Locate(bx + (x * 8), b + (y * 8), Orientation.Graphic);
                }
                else
                {
                    Commands.Locate(bx + (x * 8), b + (y * 12), Orientation.Graphic);
                }
                switch (i)
                {                        
                    // These control codes would act on the device instead of printing, so their
                    // cells are left blank.
                    case 27: // ESC
                    case 13: // CR
                    case 28: // Pfeil re
                    case 29: // Pfeil li
                    case 30: // Pfeil unt
                    case 31: // Pfeil auf
                        break;
                    default:
                        Commands.PrintText(clsVB.Chr(charOffset + i));
                        break;
                }
			}
            
            _menu.incLine(Commands, 2);
            if (fontnumber == 1)
            {
                Commands.Locate(35, 140, Orientation.Graphic);
                Commands.SelectFont(0);
                Commands.PrintText("characters " + charOffset + "  to " + (charOffset + 127));
            }


            Commands.TouchEnable();
            
            Device.Transmit();

            // GetString is sent last, so the ">>" press comes back as a KEYB_STRING_INSTR.
            Commands.GetString();
            Device.Transmit();
        }
    }

    /// <summary>
    /// Font 0, all 256 characters. Other keys are ignored and the screen stays.
    /// </summary>
    class MaxSystemFontsPage1 : MaxSystemFonts
    {
        public MaxSystemFontsPage1(Device dev) : base(dev)
        {
        }

        protected override void On_Load(object sender, EventArgs e)
        {
            SystemFont(0, 0);          
        }

        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
            {
                byte key = e.Telegram.Data.RawData[2];
                
                switch (key)
                {
                    //Blaettern
                    case 103:
                        IOMState nextState = new MaxSystemFontsPage2(_eldaTorDevice);
                        nextState.Execute(this);
                        break;
                    
                    //Ende
                    default:
                        break;                       
                }
            }
        }
    }

    /// <summary>
    /// Font 1, characters 0 to 127.
    /// </summary>
    class MaxSystemFontsPage2 : MaxSystemFonts
    {
        public MaxSystemFontsPage2(Device dev) : base(dev)
        {
        }

        protected override void On_Load(object sender, EventArgs e)
        {
            SystemFont(1, 0);          
        }

        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
            {
            byte key = e.Telegram.Data.RawData[2];
                
                switch (key)
                {
                    //Blaettern
                    case 103:
                        IOMState nextState = new MaxSystemFontsPage3(_eldaTorDevice);
                        nextState.Execute(this);
                        break;                    
                    //Ende
                    default:
                        break; 
                }
            }
        }
    }

    /// <summary>
    /// Font 1, characters 128 to 255. Paging on from here returns to the main menu.
    /// </summary>
    class MaxSystemFontsPage3 : MaxSystemFonts
    {
        public MaxSystemFontsPage3(Device dev) : base(dev)
        {
        }

        protected override void On_Load(object sender, EventArgs e)
        {
            SystemFont(1, 128);            
        }

        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
            {
                byte key = e.Telegram.Data.RawData[2];                
                switch (key)
                {
                    //Blaettern
                    case 103:
                        IOMState nextState = new MaxHome(_eldaTorDevice);
                        nextState.Execute(this);
                        break;
                    //Ende
                    default:
                        break;
                }
            }
        }
    }
}
