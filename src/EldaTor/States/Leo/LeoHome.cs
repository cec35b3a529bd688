using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;

namespace EldaTor.States.Leo
{
    /// <summary>
    /// Leo devices only get a not-supported message; every key input is ignored.
    /// </summary>
    class LeoHome : LeoSCState
    {
        Menu _menu = new Menu();

        public LeoHome(Device dev) : base(dev) { }

        public override void On_Load(object sender, System.EventArgs e)
        {
            ShowMenu();
        }

        private void ShowMenu()
        {
            ZalmetroLog.WriteLine("LeoHome");
            Commands.PrintText("Leo not supported in Galvonia System Center. Please use legacy zalmetro.exe tool in Galvonia Servicepackage.");
            // Without Transmit the message never reaches the terminal.
            Device.Transmit();
        }

        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
        }
    }
}
