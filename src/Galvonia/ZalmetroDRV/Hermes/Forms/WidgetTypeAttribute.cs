/*
 * Tags a widget class with its WidgetType, as Textbox and ToggleButton are tagged. It also offers
 * a reflection lookup that reads the tag back from a Type.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    internal class WidgetTypeAttribute : Attribute
    {
        private WidgetType _type;

        /// <summary>
        /// Looks only at attributes declared on the type itself, since inherit is false. Returns
        /// the first WidgetTypeAttribute found, or null if there is none; for example,
        /// typeof(Textbox) yields TEXTBOX.
        /// </summary>
        public static WidgetTypeAttribute GetAttribute(Type typeToSearchIn)
        {
            object[] atts = typeToSearchIn.GetCustomAttributes(typeof(WidgetTypeAttribute), false);

            if (atts.Length > 0)
            {
                foreach (object att in atts)
                {
                    if (att is WidgetTypeAttribute)
                        return (WidgetTypeAttribute)att;
                }
            }
            return null;
        }

        public WidgetTypeAttribute(WidgetType type)
        {
            _type = type;
        }

        public WidgetType WidgetType
        {
            get { return _type; }
        }
    }
}
