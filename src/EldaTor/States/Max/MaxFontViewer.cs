using System;
using System.Text;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;

namespace EldaTor.States.Max
{
    /// <summary>
    /// Pages through the code points from 0x8000 upward, 63 characters per page, using device touch
    /// buttons for jump, previous, next and exit.
    /// </summary>
    class MaxFontViewer : MaxSCState
    {
        private EldaTor _olib = LibManager.EldaTorInstance;
        private byte[] _buf = new byte[128];
        private int _page = 0;
        /// <summary>
        /// This is the highest zero-based page index, not a page count. Pages 0 through 89 give 90
        /// pages.
        /// </summary>
        private int _pages = 89; //90 Seiten à 63 Zeichen sind max 5670 Zeichen eines Unicode-Fonts.                                       

        public MaxFontViewer(Device dev) : base(dev)
        {
        }

        /// <summary>
        /// The whole screen is built as one byte sequence: header, the "page/total" text, layout,
        /// 63 two-byte characters, and the button bar.
        /// </summary>
        private void sendStuff()
        {
            System.Text.ASCIIEncoding l = new System.Text.ASCIIEncoding();
            byte[] low = new byte[] { 27, 67, 27, 128, 112, 97, 103, 101, 32 };
            
            string nrstring = _page + "/" + _pages;
            byte[] nr = l.GetBytes(nrstring);
            
            byte[] mid = new byte[] {32, 27, 80, 0, 0, 0, 27, 142, 2, 49, 20, 0, 0, 0, 0, 80, 97, 103, 101,  78, 114, 0, 27, 65, 0, 255, 27, 74, 2 };
            
            byte[] cnt = new byte[126];
            for (int i=0; i < 63; i++)
            {
                // Each character code is 32768 plus page times 63 plus i. It is stored high byte
                // first, so on page 1 with i of 0 the value 32831 is written as 0x80 then 0x3F.
                int zv = 32768 + _page * 63 + i;
                byte h= System.Convert.ToByte(zv & 0xFF);
                byte l2 = System.Convert.ToByte((zv & 0xFF00) >> 8);
                cnt[i*2] = l2;
                cnt[1 + i * 2] = h;
            }

            byte[] hi = new byte[] { 27, 74, 1, 27, 65, 0, 10, 27, 142, 3, 52, 24, 69, 88, 73, 84, 0, 32, 27, 142, 3, 50, 24, 32, 60, 60, 32, 0, 27, 142, 3, 51, 24, 
                32, 62, 62, 32, 0, 27, 80, 1, 0, 0, 27, 148, 27, 85, 255, 255, 0 };

            byte[] all = new byte[low.Length + nr.Length + mid.Length + cnt.Length + hi.Length];

            System.Array.Copy(low, 0, all, 0, low.Length);
            System.Array.Copy(nr, 0, all, low.Length, nr.Length);
            System.Array.Copy(mid, 0, all, low.Length + nr.Length, mid.Length);
            System.Array.Copy(cnt, 0, all, low.Length + nr.Length + mid.Length, cnt.Length);
            System.Array.Copy(hi, 0, all, low.Length + nr.Length + mid.Length + cnt.Length, hi.Length);

            Commands.SendSequence(all);
        }

		protected override void On_Load(object sender, EventArgs e)
		{
            sendStuff();
		}

		/// <summary>
		/// Byte 2 of the key string names the touched button. Any button other than jump, next or
		/// previous leaves for the file fonts screen.
		/// </summary>
		protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
            {
                switch (e.Telegram.Data.RawData[2])
                {
                    case 49:                        
                        _page = parseNumber(e.Telegram.Data.RawData);
                        sendStuff();
                        break;
                    case 51:
                        // Next and previous wrap around, so going past page 89 returns to 0 and
                        // going below 0 returns to 89.
                        _page += 1;
                        if (_page > _pages)
                            _page = 0;
                        sendStuff();
                        break;
                    case 50:
                        _page -= 1;
                        if (_page < 0)
                            _page = _pages;
                        sendStuff();
                        break;
                    default:
                        GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState iOMState = new MaxFileFonts(_eldaTorDevice);
                        iOMState.Execute(this);
                        break;
                }
            }
        }

        /// <summary>
        /// The page number is read from every second byte starting at offset 4, skipping a trailing
        /// 5-byte frame overhead. The result is clamped to the range 0 to _pages.
        /// </summary>
        private int parseNumber(byte[] rawData)
		{
            // A telegram too short to hold an entry keeps the page.
            if (rawData.Length < 5)
                return _page;
            int length = (rawData.Length - 5) / 2,
                   i;

            byte[] b = new byte[length];

            for (i = 0; i < b.Length; i++)
            {
                b[i] = rawData[4 + (i * 2)];
            }

            System.Text.ASCIIEncoding l = new System.Text.ASCIIEncoding();
            string s = l.GetString(b);

            
            // An empty or non-digit entry keeps the page.
            int n;
            if (!int.TryParse(s, out n))
                return _page;

            if (n > _pages)
                n = _pages;
            if (n < 0)
                n = 0;

            return n;
		}
    }
}
