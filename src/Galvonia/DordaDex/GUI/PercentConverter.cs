using System;
using System.ComponentModel;
using System.Globalization;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Shows a whole number as a percentage, e.g. "50 %", and reads it back with or without the
    /// sign.
    /// </summary>
    internal class PercentConverter : Int32Converter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is int)
                return value + " " + ResourcesLocalized.percent_sign;
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
                return base.ConvertFrom(context, culture, text.Replace(ResourcesLocalized.percent_sign, "").Trim());
            return base.ConvertFrom(context, culture, value);
        }
    }
}
