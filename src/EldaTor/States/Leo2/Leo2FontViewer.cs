using System;
using System.Text;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Leo2
{
    /// <summary>
    /// System fonts of a Leo2, page by page as on the Max (MaxSystemFonts): font 0 with all 256
    /// characters, then font 1 with characters 0 to 127 and 128 to 255, 16 in a row. Any key shows
    /// the next page; after the last one the home menu comes back.
    /// </summary>
    internal class Leo2FontViewer : Leo2SCState
    {
        private Menu _menu = new Menu();
        private int _page = 0;

        public Leo2FontViewer(Device dev) : base(dev)
        {
        }

        protected override void On_Load(object sender, EventArgs e)
        {
            ShowPage();
        }

        private void ShowPage()
        {
            int font = _page == 0 ? 0 : 1;
            int charOffset = _page == 2 ? 128 : 0;
            int rows = font == 0 ? 16 : 8;
            _menu.header(Commands, font == 0 ? "Font #0 (6x8)" : "Font #1 (8x14)");
            Commands.SelectFont(font);
            for (int y = 0; y < rows; y++)
            {
                StringBuilder line = new StringBuilder();
                for (int x = 0; x < 16; x++)
                {
                    int c = charOffset + y * 16 + x;
                    // control codes would act on the device instead of printing
                    line.Append(c == 27 || c == 13 || (c >= 28 && c <= 31) ? " " : LANSAVAN.Customers.Galvonia.Helpers.clsVB.Chr(c));
                }
                Commands.Locate(20, 20 + y * (font == 0 ? 8 : 12), Orientation.Graphic);
                Commands.PrintText(line.ToString());
            }
            Commands.GetString(1, true, 10, true, 1);
            Device.Transmit();
        }

        protected override void handleReceivedTelegramType0(object sender, GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction != GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.KEYB_STRING_INSTR)
                return;
            if (++_page <= 2)
                ShowPage();
            else
            {
                IOMState home = new Leo2Home(_eldaTorDevice);
                home.Execute(this);
            }
        }
    }
}
