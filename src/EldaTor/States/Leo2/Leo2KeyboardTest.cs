using System;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
namespace EldaTor.States.Leo2
{
    /// <summary>
    /// Represents the State of Leo2 sitting in KeyboardTest.
    /// </summary>
    internal class Leo2KeyboardTest : Leo2SCState
    {
		/// <summary>
		/// Highest key code shown in the map; codes above it are only marked with "*".
		/// </summary>
		private const int EXPECTED_KEYCODE_MAX = 28;

		const string keymap = (
	"**  01  04  02 03      \r\n" +
	"   26 27 28            \r\n" +
	"05 06  09  07 08       \r\n" +
	"10  11   12  13        \r\n" +
	"14  15   16  17        \r\n" +
	"18  19   20  21        \r\n" +
	"22  23   24  25        "
			);

		private int keymapXOffset = 4;
		private int keymapYOffset = 2;
	
		/// <summary>
		/// Indexed by key code 0..28. Each count starts at -1 and is raised to 0 during load.
		/// </summary>
		private int[] keyCounts = new int[EXPECTED_KEYCODE_MAX+1];

		public Leo2KeyboardTest(Device dev)
			:base(dev)
		{
		}

        protected override void On_Load(object sender, EventArgs e)
        {
	        try
	        {
		        // If setting the status throws, the screen is not drawn at all.
		        _eldaTorDevice.Status = global::EldaTor.Device.Stati.keyboard_testing; // must be set after global refresh!
	        }
	        catch(Exception ex)
	        {
		        AlroVo.ZalmetroLog.log( AlroVo.ZalmetroLog.LogType.Statechange, "Could not change state: "+ex.ToString());
		        return;
	        }
			Commands.ClearScreen();
			Commands.TransparentKeyMode();
			Commands.SelectFont(0);
			Commands.FontProperty( 1, 0, 0, false, 1, 0, 0, false, false, false, false);
			Commands.PrintText("                Keyboard   Test");
			Commands.SendSequence( new byte[]{ 27, 66, 0, 0 } );

			Commands.SendSequence( new byte[]{ 27, 88, 1, 0, 0, 159, 0, 159, 18, 0, 18, 0, 0, 255 } );
			updateChar(255);
	
			// clear the KeyCountList
			for (byte i=0; i < keyCounts.Length; i++)
			{
				keyCounts[i] = -1;
				updateChar(i);
			}
        }

		private string getFilledKeymapString()
		{
			string ret = "";
			ret = keymap;
        	for (int i = 0; i < keyCounts.Length; i++)
        	{
        		// Replaces two-digit codes with the last digit of their count. A count of -1 gives
        		// "-1", because % keeps the sign.
        		ret = ret.Replace(string.Format("{0,2:00}",i), (keyCounts[i] % 10).ToString());
        	}
			return ret;
		}

		/// <summary>
		/// Display column of a code: each space counts 1, each two-digit code counts 1. Example:
		/// "**  01  " has 4 spaces and 1 code, so the column is 5.
		/// </summary>
		private int getColumn(string keymapLinePart)
		{
			int numberOfSpaces = 0;
			int numberOfDigits = 0;
			numberOfSpaces = new System.Text.RegularExpressions.Regex(" ").Matches(keymapLinePart).Count;
			numberOfDigits = new System.Text.RegularExpressions.Regex("[0-9]").Matches(keymapLinePart).Count/2;
			return numberOfSpaces + numberOfDigits;
		}

		private void updateChar(byte keycode)
		{
			// Codes outside the map, such as 255 at load, print "*" at a fixed graphic position
			// instead.
			if ( keycode < keyCounts.Length)
			{
				// After the first press counts run 1..9 and then wrap back to 1; 0 is shown as
				// ".".
				if (++keyCounts[keycode] > 9)
					keyCounts[keycode] = 1;

				string mapreplace = keymap.Replace("\r\n", "N");
	        	string[] lines = mapreplace.Split(new char[]{'N'});
        		for (int j = 0; j < lines.Length; j++)
        		{
					int pos = lines[j].IndexOf(string.Format("{0,2:00}",keycode)); 
					if (pos > -1)
					{
						int column = getColumn(lines[j].Substring(0, pos));
						column += keymapXOffset;
						// Changing j is safe only because of the break right after.
						j += keymapYOffset;
						Commands.Locate(column, j, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);
						string txt = keyCounts[keycode] == 0 ? "." : keyCounts[keycode].ToString() + " ";
						Commands.PrintText(txt);
						break;
					}
        		}
			}
			else
			{
				Commands.Locate( keymapXOffset*7, keymapYOffset*16, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
				Commands.PrintText("*");
			}
		}

		protected override void handleReceivedTelegramType0(object sender, GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
		{
			if (e.Telegram.Instruction ==
				GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.KEYB_INSTR &&
				e.Telegram.Data.RawData.Length > 0)
			{
				AlroVo.ZalmetroLog.WriteLine("KEYB_INSTR");
				byte receivedCode = e.Telegram.Data.RawData[0];
				updateChar(receivedCode);
            }

		}

    }
}
