using EldaTor;
using AlroVo;
using GALVONIA.ZalmetroDRV.Hermes.Forms;


namespace EldaTor.States.Hermes
{
    /// <summary>
    /// Range check screen: Start begins a loop of postbacks, each round trip updating the counter,
    /// until Stop sets _abort.
    /// </summary>
    class SolRangecheck : Form
    {
        private Button _btnStart;
        private Button _btnClear;
        private bool _abort;
        private Label _label;
        private Label _labelExtendedRangeCheck;
        private Label _labelMaxAnswerTime;
        private Device _eldaTorDevice;
        private EldaTor _olib = LibManager.EldaTorInstance;

		private RangeCheck rangeCheck = null;

        public SolRangecheck(Device dev) : base((GALVONIA.ZalmetroDRV.Hermes.IHermesDevice)dev.IDevice)
        {
            _eldaTorDevice = dev;
            rangeCheck = new RangeCheck(dev);
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            // Starts out aborted, so a postback before Start does not run a check round.
            _abort = true;

            _labelExtendedRangeCheck = new Label(this);
            _labelExtendedRangeCheck.Top = 30;
            _labelExtendedRangeCheck.Left = 2;
            _labelExtendedRangeCheck.Width = 100;
            _labelExtendedRangeCheck.Height = 28;
            _labelExtendedRangeCheck.TextAlignment = HorizontalAlignment.LEFT;
            _labelExtendedRangeCheck.Text = "MaxDelta =";

            _labelMaxAnswerTime = new Label(this);
            _labelMaxAnswerTime.Top = _labelExtendedRangeCheck.Top;
            _labelMaxAnswerTime.Left = _labelExtendedRangeCheck.Left + _labelExtendedRangeCheck.Width;
            _labelMaxAnswerTime.Width = 100;
            _labelMaxAnswerTime.Height = _labelExtendedRangeCheck.Height;
            _labelMaxAnswerTime.TextAlignment = HorizontalAlignment.LEFT;
            _labelMaxAnswerTime.Text = "0,0s";

            // Runs before the other labels are created; it touches only the two extended-check
            // labels and rangeCheck.
            SetExtendedRangeCheck();

            _label = new Label(this);
            _label.Top = 0;
            _label.Left = 2;
            _label.Width = 272;
            _label.Height = 28;
            _label.TextAlignment = HorizontalAlignment.LEFT;
            _label.Text = "Welcome to DordaDex: Rangecheck";

            // _label is reassigned, so the welcome label stays on the form but only this counter
            // label is updated later.
            _label = new Label(this);
            _label.Top = 205;
            _label.Left = 140;
            _label.Width = 70;
            _label.Height = 20;
            _label.TextAlignment = HorizontalAlignment.CENTER;

            Panel barPanel = new Panel(this);
            barPanel.Style = "ActionBar_x2";
            barPanel.Width = 268;
            barPanel.Height = 48;
            barPanel.Top = 430;
            barPanel.Left = 2;

            _btnClear = new Button(barPanel);
            _btnClear.Width = 126;
            _btnClear.Height = 36;
            _btnClear.Left = 6;
            _btnClear.Top = 6;
            _btnClear.Text = "Stop";
            _btnClear.Style = "ActionBar_x2_1";
            _btnClear.Click += new System.EventHandler(_btnClear_Click);

            _btnStart = new Button(barPanel);
            _btnStart.Width = 126;
            _btnStart.Height = 36;
            _btnStart.Left = 136;
            _btnStart.Top = 6;
            _btnStart.Text = "Start";
            _btnStart.Style = "ActionBar_x2_2";
            _btnStart.Click += new System.EventHandler(_btnStart_Click);

            PostbackComplete += new System.EventHandler(frmPostback_PostbackComplete);

            Style = "Service";
        }

        /// <summary>
        /// Each completed postback counts as one range-check round trip; the next one is sent only
        /// while the check is running.
        /// </summary>
        private void frmPostback_PostbackComplete(object sender, System.EventArgs e)
        {
            if (!_abort)
            {
                rangeCheck.CalculateProgress();
                sendChunk();
            }
        }

        /// <summary>
        /// Stop frees the device for the alive check again; if that throws, _abort stays false and
        /// the loop keeps going.
        /// </summary>
        private void _btnClear_Click(object sender, System.EventArgs e)
        {
            try
            {
                rangeCheck.Stop();
                ((DeviceHermes)_eldaTorDevice).CheckAlive = true;
                _btnStart.Enabled = true;
            }
            catch (System.Exception ex)
            {
                ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
                return;
            }

            _abort = true;
            _eldaTorDevice.Progress = 0;
        }

        private void _btnStart_Click(object sender, System.EventArgs e)
        {
            // A second Start while the check is running would start a second postback chain.
            if (_eldaTorDevice.Status == global::EldaTor.Device.Stati.rangechecking)
                return;

            try
            {
                ZalmetroLog.WriteLine("START RANGECHECK for Sol " + _eldaTorDevice.Serialnumber);
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.rangechecking;
                ((DeviceHermes)_eldaTorDevice).CheckAlive = false;

                _btnStart.Enabled = false;
            }
            catch (System.Exception ex)
            {
                ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
                return;
            }

            // _abort must be cleared before the first postback, or the completion handler would
            // not continue the loop.
            _abort = false;
            rangeCheck.Start();

            this.DoPostback();
        }

        private void sendChunk()
        {
            _label.Text = rangeCheck.CountAsText;
            SetExtendedRangeCheck();

            // Stop may have been pressed during the round trip, so it is checked again before the
            // next postback.
            if (!_abort)
                DoPostback();
			else
				rangeCheck.Stop();
        }

        private void SetExtendedRangeCheck()
        {
            _labelExtendedRangeCheck.Visible = LibManager.EldaTorInstance.DoExtendedRangeCheck;
            _labelMaxAnswerTime.Visible = LibManager.EldaTorInstance.DoExtendedRangeCheck;

            // The label is rewritten only when the maximum has changed, to avoid sending unchanged
            // text.
            if ((LibManager.EldaTorInstance.DoExtendedRangeCheck) && (rangeCheck.MaxAnswerTimeChanged))
                _labelMaxAnswerTime.Text = rangeCheck.MaxAnserTimeAsText;
        }
    }
}
