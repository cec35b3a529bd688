using AlroVo;
using GALVONIA.ZalmetroDRV.Hermes.Forms;
using GALVONIA.ZalmetroDRV.Hermes;

namespace EldaTor.States.Hermes
{
    /// <summary>
    /// Status screen for a Hermes device; the text and the progress bar are filled only from
    /// Connector events, never by the form itself.
    /// </summary>
    class SolHome : Form
    {
        private Label _caption;
        private Label _statusLabel;
        private Label _status;
        private Device _eldaTorDevice;
        private ProgressBar _stateProgress;

        public SolHome(Device dev) : base((GALVONIA.ZalmetroDRV.Hermes.IHermesDevice)dev.IDevice)
        {
            _eldaTorDevice = dev;

            // These subscriptions are never removed here, so the Connector keeps this form alive
            // and keeps calling it after it is left.
            dev.Connector.MessageReceived += Connector_MessageReceived;
            dev.Connector.ProgressReceived += Connector_ProgressReceived;
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            int top = 20;
            int left = 11;

            _caption = new Label(this);
            _caption.Left = left;
            _caption.TextAlignment = HorizontalAlignment.CENTER;
            _caption.Width = Width - (left * 2);
            _caption.Top = top;

            top = 375;

            _statusLabel = new Label(this);
            _statusLabel.Left = left;
            _statusLabel.Top = top;
            _statusLabel.Width = 60;

            _status = new Label(this);
            _status.Left = _statusLabel.Width;
            _status.Top = top;
            _status.Width = Width - _statusLabel.Width - (left * 2);

            top += 20;

            _stateProgress = new ProgressBar(this);
            _stateProgress.Left = left;
            _stateProgress.Top = top;
            _stateProgress.Width = Width - (left * 2);
            _stateProgress.Height = 18;
            _stateProgress.Visible = false;

            Style = "Service";
        }

        /// <summary>
        /// Each receiver[i] says which label gets msg[i]; if the arrays differ in length, the extra
        /// entries are ignored.
        /// </summary>
        public void Connector_MessageReceived(object sender, Connector.MessageReceiver[] receiver, string[] msg)
        {
            // A non-null sender marks a call from the Connector, which is re-posted through
            // Device.BeginInvoke with a null sender; the second pass then updates the labels.
            if (sender != null)
            {
                 Device.BeginInvoke(new Connector.MessageEventHandler(Connector_MessageReceived), new object[] { null, receiver, msg });
                 return;
            }

            for (int i = 0; i < receiver.Length && i < msg.Length; ++i)
            {
                switch (receiver[i])
                {
                    case Connector.MessageReceiver.Caption:
                        _caption.Text = msg[i];
                        break;

                    case Connector.MessageReceiver.StatusFix:
                        _statusLabel.Text = msg[i];
                        break;

                    case Connector.MessageReceiver.StatusValue:
                        _status.Text = msg[i];
                        break;
                }
            }

            // Label changes only reach the terminal once Transmit is called.
            this.Device.Transmit();            
        }

        public void Connector_ProgressReceived(object sender, int progress)
        {
            if (sender != null)
            {
                Device.BeginInvoke(new Connector.ProgressEventHandler(Connector_ProgressReceived), new object[] { null, progress });
                return;
            }

            // Zero hides the bar, so a progress of 0 also means idle.
            _stateProgress.Value = progress;
            _stateProgress.Visible = (progress != 0)  ? true : false;

            Device.Transmit();
        }
    }
}
