using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using AlroVo;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Accepts an empty text or a dotted IPv4 address. The static checks judge an address
    /// together with its subnet mask and give the message to show.
    /// </summary>
    internal class IPConverter : StringConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = ((string)value).Trim();
            if (text.Length > 0 && ToUInt32(text) == null)
                throw new ArgumentException(ResourcesLocalized.ipaddress_invalid);
            return text;
        }

        /// <summary>
        /// A mask is valid when its ones are contiguous from the left. netmask is the parsed mask,
        /// also when it is not a valid mask, and null when the text is no address.
        /// </summary>
        internal static bool CheckValidtyOfSubnetMask(string subnetMask, out string message, out IPAddress netmask)
        {
            SubnetMaskValidity validity = SubnetMaskValidity.Okay;
            uint? mask = ToUInt32(subnetMask);
            netmask = mask == null ? null : IPAddress.Parse(subnetMask.Trim());
            if (mask == null)
                validity = SubnetMaskValidity.InvalidIPAddress;
            else if (mask.Value == 0 || ((~mask.Value + 1) & ~mask.Value) != 0)
                validity = SubnetMaskValidity.InvalidSubnetMask;
            message = validity == SubnetMaskValidity.Okay ? "" : ResourcesLocalized.subnetmask_invalid;
            return validity == SubnetMaskValidity.Okay;
        }

        /// <summary>
        /// Refuses an address that is no dotted IPv4 address, a reserved one (0.x, 127.x,
        /// multicast and above), and with a netmask the subnet's network and broadcast addresses.
        /// </summary>
        internal static bool CheckValidityOfIpAddress(string ipAddress, IPAddress netmask, out string message)
        {
            IPAddressValidity validity = IPAddressValidity.Okay;
            uint? address = ToUInt32(ipAddress);
            uint? mask = netmask == null ? null : ToUInt32(netmask.ToString());
            uint hostBits = mask == null ? 0 : ~mask.Value;
            if (address == null)
                validity = IPAddressValidity.InvalidIPAddress;
            else if ((address.Value >> 24) == 0 || (address.Value >> 24) == 127 || (address.Value >> 24) >= 224)
                validity = IPAddressValidity.IsReservedAddress;
            else if (hostBits > 1 && (address.Value & hostBits) == 0)
                validity = IPAddressValidity.EqualsNetworkAddress;
            else if (hostBits > 1 && (address.Value & hostBits) == hostBits)
                validity = IPAddressValidity.EqualsBroadcastAddress;

            switch (validity)
            {
                case IPAddressValidity.InvalidIPAddress: message = ResourcesLocalized.ipaddress_invalid; break;
                case IPAddressValidity.IsReservedAddress: message = ResourcesLocalized.ipaddress_special; break;
                case IPAddressValidity.EqualsNetworkAddress: message = ResourcesLocalized.ipaddress_network; break;
                case IPAddressValidity.EqualsBroadcastAddress: message = ResourcesLocalized.ipaddress_broadcast; break;
                default: message = ""; break;
            }
            return validity == IPAddressValidity.Okay;
        }

        /// <summary>
        /// The address as a number, first byte highest; null unless the text is four numbers
        /// 0-255 separated by dots.
        /// </summary>
        private static uint? ToUInt32(string text)
        {
            string[] parts = (text ?? "").Trim().Split('.');
            if (parts.Length != 4)
                return null;
            uint result = 0;
            foreach (string part in parts)
            {
                byte b;
                if (!Byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out b))
                    return null;
                result = (result << 8) | b;
            }
            return result;
        }
    }
}
