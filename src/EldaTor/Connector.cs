namespace EldaTor
{
	/// <summary>
	/// Summary description for Connector.
	/// </summary>
    public class Connector
    {
        /// <summary>
        /// Tells a UI handler which display field each message entry is for.
        /// </summary>
        public enum MessageReceiver {Caption, StatusFix, StatusValue};
        public delegate void MessageEventHandler(object source, MessageReceiver[] receiver, string[] msg);
        public event MessageEventHandler MessageReceived;
        
        public delegate void ProgressEventHandler(object source, int value);
        public event ProgressEventHandler ProgressReceived;

        protected Device _eldaTorDevice;

        /// <summary>
        /// Registers itself on the device, so a device keeps only the connector created last.
        /// </summary>
        public Connector(Device dev)
        {
            _eldaTorDevice = dev;
            _eldaTorDevice.Connector = this;
        }

        /// <summary>
        /// Nothing happens when there are no subscribers.
        /// </summary>
        public virtual void sendMessage(MessageReceiver[] receiver, string[] s)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, receiver, s);
            }
        }

        public virtual void sendProgress(int progress)
        {
            if (ProgressReceived != null)
            {
                ProgressReceived(this, progress);
            }
        }
    }
}
