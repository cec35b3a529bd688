/*
 * Maps the seven supported codepage values to their localized display strings and maps those
 * strings back. The two methods are meant to round-trip, though they handle unknown input
 * differently: the forward direction throws, while the reverse direction falls back to code page
 * 850.
 */
using System;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
	/// <summary>
	/// Converts between codepages and their localized display strings.
	/// </summary>
	class ResourcesSupport
	{
        /// <summary>
        /// Any enum value outside the seven listed cases, such as a number cast to the enum,
        /// reaches the default branch and throws.
        /// </summary>
        internal string CodepageToLocalizedString(EldaTor.EldaTor.Codepages codepage)
        {
            switch (codepage)
            {
                case EldaTor.EldaTor.Codepages.CODEPAGE_850: return ResourcesLocalized.CODEPAGE_850;
                case EldaTor.EldaTor.Codepages.CODEPAGE_852: return ResourcesLocalized.CODEPAGE_852;
                case EldaTor.EldaTor.Codepages.CODEPAGE_1250: return ResourcesLocalized.CODEPAGE_1250;
                case EldaTor.EldaTor.Codepages.CODEPAGE_1251: return ResourcesLocalized.CODEPAGE_1251;
                case EldaTor.EldaTor.Codepages.CODEPAGE_1252: return ResourcesLocalized.CODEPAGE_1252;
                case EldaTor.EldaTor.Codepages.CODEPAGE_1253: return ResourcesLocalized.CODEPAGE_1253;
                case EldaTor.EldaTor.Codepages.CODEPAGE_1257: return ResourcesLocalized.CODEPAGE_1257;
                default: throw new Exception("Unknown codepage");
            }
        }

        internal EldaTor.EldaTor.Codepages StringToCodepage(string codepage)
        {
            // Starting at 850 means the 850 string, and any unmatched string including null,
            // returns 850 instead of failing.
            EldaTor.EldaTor.Codepages cp = EldaTor.EldaTor.Codepages.CODEPAGE_850;

            // C# string == compares ordinally and case-sensitively, so the text must equal the
            // resource string exactly.
            if      (codepage == ResourcesLocalized.CODEPAGE_852)   cp = EldaTor.EldaTor.Codepages.CODEPAGE_852;
            else if (codepage == ResourcesLocalized.CODEPAGE_1250)  cp = EldaTor.EldaTor.Codepages.CODEPAGE_1250;
            else if (codepage == ResourcesLocalized.CODEPAGE_1251)  cp = EldaTor.EldaTor.Codepages.CODEPAGE_1251;
            else if (codepage == ResourcesLocalized.CODEPAGE_1252)  cp = EldaTor.EldaTor.Codepages.CODEPAGE_1252;
            else if (codepage == ResourcesLocalized.CODEPAGE_1253)  cp = EldaTor.EldaTor.Codepages.CODEPAGE_1253;
            else if (codepage == ResourcesLocalized.CODEPAGE_1257)  cp = EldaTor.EldaTor.Codepages.CODEPAGE_1257;

            return cp;
        }
    }
}
