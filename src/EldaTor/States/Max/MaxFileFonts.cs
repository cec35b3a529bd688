using AlroVo;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.FunctionLayer;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Utils;
using OMStateMachine = GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Max
{
    /// <summary>
    /// Demo screen that builds the whole page with one raw command sequence; keys choose download,
    /// view or exit.
    /// </summary>
    internal class MaxFileFonts : MaxSCState
    {
        #region Data

        private Menu _menu = new Menu();


        #endregion

        #region Creator
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">assigned device object</param>
        public MaxFileFonts(Device dev) : base(dev)
        {
        }
        #endregion


        #region handleOnLoad (MaxSCState)
        protected override void On_Load(object sender, System.EventArgs e)
        {
            ZalmetroLog.WriteLine("Font file Demo");

            // Raw command bytes for the screen: the text is sent as ASCII and each entry sends a
            // key code '1', '2' or 'e' back in KEYB_STRING_INSTR.
            byte[] seq = new byte[] 
            {  
                0x1B,0x43,0x1B,0x53,0x1B,0x80,
                (byte)'F',(byte)'o',(byte)'n',(byte)'t',(byte)' ',
                (byte)'F',(byte)'i',(byte)'l',(byte)'e',(byte)' ',
                (byte)'D',(byte)'e',(byte)'m',(byte)'o',(byte)':',0x0d, 
                
                0x1B,0x84,0x41,0x80,0x00,0x0d, (byte)'(',(byte)'u',(byte)'s',(byte)'e',(byte)'r',(byte)' ',
                (byte)'f',(byte)'o',(byte)'n',(byte)'t',(byte)' ',
                (byte)'f',(byte)'i',(byte)'l',(byte)'e',(byte)'s',(byte)' ',
                (byte)'c',(byte)'a',(byte)'n',(byte)' ',
                (byte)'b',(byte)'e',(byte)' ',
                (byte)'d',(byte)'o',(byte)'w',(byte)'n',(byte)'l',(byte)'o',(byte)'a',(byte)'d',(byte)'e',(byte)'d',(byte)' ',
                (byte)'t',(byte)'o',(byte)' ',
                (byte)'t',(byte)'h',(byte)'e',(byte)' ',
                (byte)'D',(byte)'o',(byte)'n',(byte)'\'',(byte)'s',(byte)' ',
                (byte)'r',(byte)'a',(byte)'m',(byte)' ',
                (byte)'d',(byte)'i',(byte)'s',(byte)'k',(byte)')',0x0d,
                0x0d,
                (byte)'h',(byte)'e',(byte)'r',(byte)'e',(byte)' ',
                (byte)'w',(byte)'e',(byte)' ',
                (byte)'d',(byte)'o',(byte)'w',(byte)'n',(byte)'l',(byte)'o',(byte)'a',(byte)'d',(byte)' ',
                (byte)'a',(byte)' ',
                (byte)'l',(byte)'a',(byte)'r',(byte)'g',(byte)'e',(byte)' ',
                (byte)'f',(byte)'o',(byte)'n',(byte)'t',(byte)' ',
                (byte)'f',(byte)'i',(byte)'l',(byte)'e',(byte)' ',
                (byte)'(',(byte)'2',(byte)'6',(byte)'0',(byte)'k',(byte)')',(byte)' ',
                (byte)'t',(byte)'h',(byte)'a',(byte)'t',(byte)' ',
                (byte)'i',(byte)'n',(byte)'c',(byte)'l',(byte)'u',(byte)'d',(byte)'e',(byte)'s',(byte)' ',
                (byte)'t',(byte)'h',(byte)'e',(byte)' ',
                (byte)'C',(byte)'H',(byte)'I',(byte)'N',(byte)'E',(byte)'S',(byte)'E',(byte)' ',
                (byte)'c',(byte)'h',(byte)'a',(byte)'r',(byte)'a',(byte)'c',(byte)'t',(byte)'e',(byte)'r',(byte)' ',
                (byte)'s',(byte)'e',(byte)'t',(byte)'.',0x0d,
                0x0d,
                0x1B,0x4A,0x01,
                0x1B,0x8E,0x02,(byte)'1',0x18,(byte)' ',(byte)'D',(byte)'o',(byte)'w',(byte)'n',(byte)'l',(byte)'o',(byte)'a',(byte)'d',(byte)' ',(byte)0x00,
                0x1B,0x8E,0x02,(byte)'2',0x18,(byte)' ',(byte)'V',(byte)'i',(byte)'e',(byte)'w',(byte)' ',(byte)0x00,
                0x1B,0x8E,0x02,(byte)'e',0x18,(byte)' ',(byte)'E',(byte)'x',(byte)'i',(byte)'t',(byte)' ',(byte)0x00,
                0x1B,0x94,
                0x1B,0x55,0xff,0xff,0x00
            };

            // No Device.Transmit here; the page is sent only when the queued commands are
            // transmitted elsewhere.
            Commands.SendSequence(seq);
        }
        #endregion

        #region handleReceivedTelegramType0 (MaxSCState)
        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {

            if ((e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
                && (e.Telegram.Data.RawData.Length > 2))
            {
                // Byte 2 holds the key code set in the sequence; 0x31 is '1' and 0x32 is '2'.
                switch (e.Telegram.Data.RawData[2])
                {
                    case 0x31: // Download
                        {
                            OMStateMachine.IOMState s = new MaxFontDownload(_eldaTorDevice);
                            s.Execute(this);
                            break;
                        }
                    case 0x32: // View
                        {
                            OMStateMachine.IOMState s = new MaxFontViewer(_eldaTorDevice);
                            s.Execute(this);
                            break;
                        }
                    // 'e' (Exit) and any other key return to the home screen.
                    default:
                        {
                            OMStateMachine.IOMState s = new Max.MaxHome(_eldaTorDevice);
                            s.Execute(this);
                            break;
                        }

                }
            }
        }
        #endregion

    }
}
