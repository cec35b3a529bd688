/*
 * Draws a title screen on a display and then steps a text cursor down through the lines below it,
 * using one of three command interfaces. header sets the window, clears the screen, selects font
 * 0, sends two fixed escape sequences, prints the title at graphic position (20, 2) and resets the
 * cursor. incLine then moves that cursor. The cursor lives in instance fields shared by all
 * overloads, so header is expected to run before the first incLine on the same instance.
 */
namespace EldaTor.States
{
    class Menu
    {
        /// <summary>
        /// Row and column of the text cursor, shared by every overload. Before any header call both
        /// are 0, so an incLine with cnt 1 would locate at row 1.
        /// </summary>
        int _row;
        int _col;
       
        /// <summary>
        /// classic
        /// </summary>
        /// <param name="Commands"></param>
        /// <param name="text"></param>
        public void header(GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IMaxCommands Commands, string text)
        {
            Commands.TouchReset();
            Commands.SendSequence(new byte[] { 27, 151, 4 }); //BACKLIGHT
            Commands.SetWindow(0, 0, 160, 160);
            Commands.ClearScreen();
            Commands.SelectFont(0);
            Commands.FontProperty(1, 0, 0, false, 1, 0, 0, false, false, false, false);
            Commands.GetStringMode();
            Commands.SendSequence(new byte[] { 27, (byte)'B', 0, 0 });
            Commands.SendSequence(new byte[] { 27, (byte)'X', 1, 0, 0, 159, 0, 159, 18, 0, 18, 0, 0, 255});

            Commands.Locate(20, 2, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText(text);

            // After this reset, an incLine with cnt 1 locates at column 1, row 3, and a following
            // one with cnt 2 locates at row 5.
            _row = 2;
            _col = 1;
        }

        /// donic
        public void header(GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IDonCommands Commands, string text)
        {
            Commands.TouchReset();
            Commands.SendSequence(new byte[] { 27, 151, 4 }); //BACKLIGHT
            Commands.SetWindow(0, 0, 160, 160);
            Commands.ClearScreen();
            Commands.SelectFont(0);
            Commands.FontProperty(1, 0, 0, false, 1, 0, 0, false, false, false, false);
            Commands.GetStringMode();
            Commands.SendSequence(new byte[] { 27, (byte)'B', 0, 0 });
            Commands.SendSequence(new byte[] { 27, (byte)'X', 1, 0, 0, 159, 0, 159, 18, 0, 18, 0, 0, 255 });

            Commands.Locate(20, 2, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText(text);

            _row = 2;
            _col = 1;
        }

        /// <summary>
        /// leo2
        /// </summary>
        /// <param name="Commands"></param>
        /// <param name="text"></param>
        public void header(GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.ILeo2Commands Commands, string text)
        {
            // Unlike the IMaxCommands and IDonCommands overloads, this one sends no TouchReset
            // before the backlight sequence; every later step matches them.
            Commands.SendSequence(new byte[] { 27, 151, 4 }); //BACKLIGHT
            Commands.SetWindow(0, 0, 160, 160);
            Commands.ClearScreen();
            Commands.SelectFont(0);
            Commands.FontProperty(1, 0, 0, false, 1, 0, 0, false, false, false, false);
            Commands.GetStringMode();
            Commands.SendSequence(new byte[] { 27, (byte)'B', 0, 0 });
            Commands.SendSequence(new byte[] { 27, (byte)'X', 1, 0, 0, 159, 0, 159, 18, 0, 18, 0, 0, 255 });

            Commands.Locate(20, 2, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText(text);

            _row = 2;
            _col = 1;
        }

        /// <summary>
        /// classic
        /// </summary>
        /// <param name="Commands"></param>
        public void incLine(GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IMaxCommands Commands, int cnt)
        {
            // Row grows by cnt with no upper limit applied here, and the column returns to 1. The
            // locate uses Orientation.Text, not the Graphic orientation that header used for the
            // title.
            _row += cnt;
            _col = 1;
            Commands.Locate(_col, _row, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);
        }

        /// <summary>
        /// donic
        /// </summary>
        /// <param name="Commands"></param>
        public void incLine(GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IDonCommands Commands, int cnt)
        {
            _row += cnt;
            _col = 1;
            Commands.Locate(_col, _row, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);
        }

        /// <summary>
        /// leo2
        /// </summary>
        /// <param name="Commands"></param>
        public void incLine(GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.ILeo2Commands Commands, int cnt)
        {
            _row += cnt;
            _col = 1;
            Commands.Locate(_col, _row, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);
        }

        
    
    }
}
