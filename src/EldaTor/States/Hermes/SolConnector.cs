using System;
using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;
using static GALVONIA.ZalmetroDRV.HermesManager;

namespace EldaTor.States.Hermes
{
	/// <summary>
	/// Summary description for SolConnector.
	/// </summary>
	internal class SolConnector : Connector
	{
        protected string _firmwareBasePath = EldaTor.getFirmwarePath(); 

		public SolConnector(EldaTor caller, Device device) : base(device)
		{
		}

        public string getFirmwarePath()
        {
            return _firmwareBasePath + "/SOL/";
        }

        public DeviceHandheld Handheld
        {
            get {return (DeviceHandheld)_eldaTorDevice;}
        }

        /// <summary>
        /// Order matters: reset, then version, then the form, then PowerOnArrived, and the appeared
        /// event is raised last.
        /// </summary>
        public void hermesPowerOn(object sender, PowerOnEventArgs e)
        {
            ZalmetroLog.WriteLine("hermesPowerOn");
            Handheld.reset();
            Handheld.enablePowerStateEvents();

            Handheld.ConnectionType = e.ConnectionType;
            if(Handheld.IsEmulation)
            {
                Handheld.Version = Handheld.GetDeviceInfo().FenviviaReleaseVersion;
                Handheld.EmulationVersion = e.Device.Version.ToString();  
            }
            else
                Handheld.Version = e.Device.Version.ToString();

            // Radio connections open the range check first; other connections go straight to the
            // home form.
            if (Handheld.ConnectionType == ConnectionType.RADIO)
            {
                ZalmetroLog.WriteLine("Show SolRangecheck-Form");
                SolRangecheck rangecheck = new SolRangecheck(Handheld);
                rangecheck.Show();
            }
            else
            {
                ZalmetroLog.WriteLine("Create SolHome-Form");
                SolHome solhome = new SolHome(Handheld);
                ZalmetroLog.WriteLine("Show SolHome");
                solhome.Show();
            }

            ((DeviceHermes)Handheld).PowerOnArrived();

            Handheld.fireDeviceAppearedEvent();
        }
	}
}
