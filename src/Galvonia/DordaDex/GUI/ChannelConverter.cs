using System;
using System.ComponentModel;
using System.Globalization;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Accepts a radio channel number from the range EldaTor offers (getAvailableChannels).
    /// </summary>
    internal class ChannelConverter : StringConverter
    {
        internal const int MinChannel = 5;
        internal const int MaxChannel = 65;

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = ((string)value).Trim();
            int channel;
            if (!Int32.TryParse(text, out channel))
                throw new ArgumentException(ResourcesLocalized.channel_invalid1);
            if (channel < MinChannel || channel > MaxChannel)
                throw new ArgumentException(String.Format(ResourcesLocalized.channel_invalid2, MinChannel, MaxChannel));
            return channel.ToString();
        }
    }
}
