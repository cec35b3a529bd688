using System;
using System.ComponentModel;
using System.Globalization;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Accepts a port number that HostPort.CheckValidity allows.
    /// </summary>
    internal class PortConverter : Int32Converter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            int port;
            if (!Int32.TryParse(((string)value).Trim(), out port))
                throw new ArgumentException(ResourcesLocalized.port_invalid1);
            if (!HostPort.CheckValidity(port))
                throw new ArgumentException(String.Format(ResourcesLocalized.port_invalid2, HostPort.MinPort, HostPort.MaxPort));
            return port;
        }
    }
}
