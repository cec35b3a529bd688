using AlroVo;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Utils;

namespace EldaTor.States.Leo
{
    class LeoPowerOn :LeoSCState
    {
        Menu _menu=new Menu();
        EldaTor _caller = LibManager.EldaTorInstance;

        public LeoPowerOn(Device dev):base(dev)
        {
            ZalmetroLog.WriteLine("LeoPowerOn");
            // The device is reset when this state is created, before any telegram arrives.
            dev.reset();
        }

        public override void On_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Any telegram, whatever its instruction, moves the device on to LeoHome.
        /// </summary>
        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            LeoHome LeoHome = new LeoHome(_eldaTorDevice);
            IOMState omState = LeoHome;
            omState.Execute(this);
        }
    }
}
