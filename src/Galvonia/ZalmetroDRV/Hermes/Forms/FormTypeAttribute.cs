/*
 * Marks a class with a FormType. GetAttribute looks up that attribute on a type, including
 * inherited ones, and returns null when there is none.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    class FormTypeAttribute: Attribute
    {
        FormType _type;

        public static FormTypeAttribute GetAttribute(Type typeToSearchIn)
        {
            object[] attributes = typeToSearchIn.GetCustomAttributes(typeof(FormTypeAttribute), true);
            if (attributes.Length > 0)
            {
                // Walks the array from the end, so when several matches are returned, the last one
                // in the array wins.
                for (int i = attributes.Length - 1; i >= 0; i--)
                {
                    object attribute = attributes[i];
                    if (attribute is FormTypeAttribute)
                        return attribute as FormTypeAttribute;
                }
            }
            return null;
        }

        public FormTypeAttribute(FormType type)
        {
            _type = type;
        }

        public FormType FormType
        {
            get { return _type; }
        }
    }
}
