namespace EldaTor
{
    /// <summary>
    /// Immutable channel number plus its EU permission, fixed when the channel is constructed.
    /// </summary>
    public class Channel
    {
        /// <summary>
        /// Channels below 42 are not allowed in the EU; 42 and above are.
        /// </summary>
        private const int minChannelForEU = 42; // states the channel number from which on the channel is allowed to be used within the European Union

        private int _channel;
        private bool  _channel_allowed_within_european_union;

        /// <summary>
        /// Returns the channel number. The channel number is the number the device distributes
        /// the telegrams to other stations
        /// </summary>
        public int ChannelNumber
        {
            get { return _channel; }
        }
        /// <summary>
        /// returns the channel number as string
        /// equivalent to ChannelNumber.ToString()
        /// </summary>
        public override string ToString()
        {
            return _channel.ToString();
        }
        /// <summary>
        /// Constructor creates a channel
        /// </summary>
        public Channel(int channelNumber)
        {
            _channel = channelNumber;
            // Same rule as IsChannelAllowedWithinEuropeanUnion; change both together.
            if (channelNumber < minChannelForEU)
            {
                _channel_allowed_within_european_union = false;
            }
            else
            {
                _channel_allowed_within_european_union = true;
            }
        }
        /// <summary>
        /// returns if the channel is allowed to be used within the european union.
        /// </summary>
        public bool ChannelAllowedWithinEuropeanUnion
        {
            get { return _channel_allowed_within_european_union; }
        }

        /// <summary>
        /// helper function. determines if the channel number specified is allowed within
        /// the european union or not
        /// </summary>
        /// <param name="channelNumber">the channel number to check</param>
        public static bool IsChannelAllowedWithinEuropeanUnion(int channelNumber)
        {
            // For example, 41 -> false and 42 -> true.
            return (channelNumber >= minChannelForEU);
        }
    }
}
