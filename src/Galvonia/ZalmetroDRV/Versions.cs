/*
 * Supplies the driver version that the facade logs when it loads, parsed from the CmcVersion
 * constant.
 */
using System;
using System.Linq;

namespace GALVONIA.ZalmetroDRV
{
    static class Versions
    {
        public const string CmcVersion = "2.18.0.0";

        public static Version GetVersion()
        {
            string version = CmcVersion;

            if (version.Contains("DRIVER_VERSION")) //version not substituted when building VS project directly
            {
                return typeof(Version).Assembly.GetName().Version;
            }
            else
            {
                return new Version(version);
            }
        }

        /// <summary>
        /// This is computed once, during type initialization.
        /// </summary>
        public static readonly Version DriverVersion = GetVersion();
    }
}
