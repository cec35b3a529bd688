using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using System.Text; 
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Don
{
	/// <summary>
	/// Summary description for DonFontViewer.
	/// </summary>
	internal class DonFontViewer : DonSCState
	{
        private EldaTor _olib = LibManager.EldaTorInstance;

        private byte[] _buf = new byte[128];

        /// <summary>
        /// Page index runs from 0 to _pages inclusive, so 90 pages in all.
        /// </summary>
        private int _page = 0;
        private int _pages = 89;

		public DonFontViewer(Device dev) : base(dev)
		{
		}

        /// <summary>
        /// Builds one screen: a header with "page n/89", 63 glyph codes for the current page, and
        /// the EXIT, &lt;&lt; and &gt;&gt; buttons.
        /// </summary>
        private void sendStuff()
        {
            ASCIIEncoding enc = new ASCIIEncoding();

            byte[] gs = new byte[]
                            {
                                0x1B, 0x43, 0x1B, 0x80, (byte)'p',(byte)'a',(byte)'g',(byte)'e',(byte)' '
                            };

            // The page text is variable length, so the buffer is put together from parts instead
            // of being one literal.
            string pc = _page.ToString() + "/" + _pages.ToString();

            byte[] vs = enc.GetBytes(pc);

            byte[] gt = new byte[]
                            {
                                0x20, 0x1B, 0x50, 0x00, 0x00, 0x00, 0x1B, 0x8E, 0x02, 0x31, 
                                0x14, 0x00, 0x00, 0x00, 0x00, (byte)'P',(byte)'a',(byte)'g',(byte)'e',(byte)'N',
                                (byte)'r',0x00, 0x1B, 0x41, 0x00, 0xFF, 0x1B, 0x4A, 0x02
                            };

            byte[] ws = new byte[2*63];

            for (int x = 0; x < 63; x ++)
            {
                // Codes start at 0x8000, 63 per page; page 2, slot 0 gives 0x807E, sent high byte
                // first as 0x80, 0x7E.
                int t = _page * 63 + x + 0x8000;
                byte b1 = System.Convert.ToByte(t & 0x00FF);
                byte b2 = System.Convert.ToByte((t&0xFF00) >> 8);
                ws[x*2] = b2;
                ws[x*2 + 1] = b1;
            }

            byte[] xs = new byte[]
                            {
                                0x1B, 0x4A, 0x01, 0x1B, 0x41, 0x00, 0x0A, 
                                0x1B, 0x8E, 0x03, 0x34, 0x18, 
                                (byte)'E',(byte)'X',(byte)'I',(byte)'T',0x00,
                                0x20, 
                                0x1B, 0x8E, 0x03, 0x32, 0x18, 
                                0x20, 
                                (byte)'<',(byte)'<',
                                0x20, 
                                0x00, 
                                0x1B, 0x8E, 0x03, 0x33, 0x18, 
                                0x20, 
                                (byte)'>',(byte)'>',
                                0x20, 0x00, 
                                0x1B, 0x50, 0x01, 0x00, 0x00, 0x1B, 0x94, 0x1B, 0x55, 0xFF, 0xFF, 0x00
                            };

            byte[] gu = new byte[gs.Length + vs.Length + gt.Length + ws.Length + xs.Length];
            System.Array.Copy(gs, 0, gu, 0, gs.Length); 
            System.Array.Copy(vs, 0, gu, gs.Length, vs.Length);
            System.Array.Copy(gt, 0, gu, gs.Length + vs.Length, gt.Length);
            System.Array.Copy(ws, 0, gu, gs.Length + vs.Length + gt.Length, ws.Length);
            System.Array.Copy(xs, 0, gu, gs.Length + vs.Length + gt.Length + ws.Length, xs.Length);

            Commands.SendSequence(gu);
        }

        override protected void On_Load(object sender, System.EventArgs e)
        {
            sendStuff();
        }

        private int parseNumber(byte[] rawData)
        {
            // Takes every second byte from offset 4 and drops a 5-byte frame; e.g. 11 raw bytes
            // give 3 characters. A shorter telegram holds no entry and keeps the page.
            if (rawData.Length < 5)
                return _page;
            int l = (rawData.Length - 5) /2 ;
            byte[] c = new byte[l];
            for (int i = 0; i < c.Length; i ++)
            {
                c[i] = rawData[4 + i * 2];
            }
            ASCIIEncoding e = new ASCIIEncoding();
            string s = e.GetString(c);
            // An empty or non-digit entry keeps the page; the result is clamped to 0.._pages.
            int r;
            if (!int.TryParse(s, out r))
                return _page;
            if (r > _pages)
                r = _pages;
            if (r < 0)
                r = 0;
            return r;
        }

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            { //key pressed
                // RawData[2] is the button code, so shorter telegrams are ignored.
                if (e.Telegram.Data.RawData.Length > 2)
                {
                    switch (e.Telegram.Data.RawData[2])
                    {
                        case 0x31:
                            _page = parseNumber(e.Telegram.Data.RawData);
                            sendStuff();
                            break;
                        case 0x33:
                            _page++;
                            // Paging wraps at both ends: past the last page returns to 0, and
                            // before 0 goes to the last page.
                            if (_page > _pages)
                                _page = 0;
                            sendStuff();
                            break;
                        case 0x32:
                            _page--;
                            if (_page < 0)
                                _page = _pages;
                            sendStuff();
                            break;
                        // Any other button code, EXIT included, goes back to the font file state.
                        default:
                            IOMState state = new DonFileFonts(_eldaTorDevice);
                            state.Execute(this);
                            break;
                    }
                }
            }

        }
    }
}
