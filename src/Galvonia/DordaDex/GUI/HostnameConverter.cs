using System;
using System.ComponentModel;
using System.Globalization;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Accepts a host name of ASCII letters, digits and hyphens.
    /// </summary>
    internal class HostnameConverter : StringConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = ((string)value).Trim();
            foreach (char c in text)
            {
                if (!(c < 128 && (Char.IsLetterOrDigit(c) || c == '-')))
                    throw new ArgumentException(ResourcesLocalized.hostname_invalid);
            }
            return text;
        }
    }
}
