/*
 * Holds the firmware version read from the local firmware archive and compares version strings.
 * InitAvailableVersion reads the archive and sets a static flag, and Version and the members built
 * on it poll until that flag is set. Comparisons strip a "-dev" suffix and then use OVersion
 * ordering.
 */
using System;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Tar;

namespace EldaTor
{
    static class HermesFWVersion
    {
        private const string lowestFWVersionTFT = "1.5.1.0";

        /// <summary>
        /// Set by InitAvailableVersion and polled by MakeSureFWVersionIsInitialized.
        /// </summary>
        private static bool hermesFWVersionInitialized = false;
        internal static bool HermesFWVersionIsInitialized
        {
            get { return hermesFWVersionInitialized; }
        }
        /// <summary>
        /// Removes the suffix once, so "1.6.0-dev" becomes "1.6.0"; other strings come back
        /// unchanged.
        /// </summary>
        private static string RemoveSuffixIfNeeded(string str, string suffix)
        {
            if (str.EndsWith(suffix))
                return str.Substring(0, str.Length - suffix.Length);
            else
                return str;
        }
        /// <summary>
        /// A null or empty argument counts as equal and yields 0, so callers testing for &gt; 0
        /// treat an unknown version as not newer.
        /// </summary>
        public static int CompareFWVersions(string version1, string version2)
        {
            if (String.IsNullOrEmpty(version1) || String.IsNullOrEmpty(version2))
                return 0;

            // remove potential -dev suffix
            version1 = RemoveSuffixIfNeeded(version1, "-dev");
            version2 = RemoveSuffixIfNeeded(version2, "-dev");

            OVersion v1 = OVersion.Parse(version1);
            OVersion v2 = OVersion.Parse(version2);
            int res = v1.CompareTo(v2);
            return res;
            
        }

        /// <summary>
        /// Stays empty unless an om_version entry is found.
        /// </summary>
        static string _availableVersion = string.Empty;

        /// <summary>
        /// Polls every 100 ms on the calling thread and returns only after InitAvailableVersion has
        /// set the flag.
        /// </summary>
        private static void MakeSureFWVersionIsInitialized()
        {
            while (!hermesFWVersionInitialized)
            {
                AlroVo.ZalmetroLog.WriteLine("Sol-Device detected - wait for Version-Initialization");
                System.Threading.Thread.Sleep(100);
            }
            AlroVo.ZalmetroLog.WriteLine("Sol-Version is initialized");
        }

        public static string Version
        {
            get
            { 
                MakeSureFWVersionIsInitialized(); 
                return _availableVersion; 
            }
        }

        /// <summary>
        /// Emulated devices need the other firmware file and real ones need the archive. Force mode
        /// then allows the update, and otherwise the device's own AvailableVersion must compare
        /// greater than its Version.
        /// </summary>
        public static bool DeviceCanBeUpdated(DeviceHandheld dev)
        {
            if (dev.IsEmulation && !LibManager.EldaTorInstance.RubiconFWFileExists())
                return false;

            if (!dev.IsEmulation && !LibManager.EldaTorInstance.HermesFWFileExists())
                return false;

            if (EldaTor.isFirmwareUpdateForceMode())
                return true;

            return CompareFWVersions(dev.AvailableVersion, dev.Version) > 0;
        }
        /// <summary>
        /// Reads Version, so it blocks until initialization; an empty version on either side gives
        /// false.
        /// </summary>
        public static bool DeviceVersionIsOlder(Device dev)
        {
            return  CompareFWVersions(Version, dev.Version 
                    ) > 0;
        }
        /// <summary>
        /// Marks the version as initialized even when there is no archive, leaving Version empty,
        /// so waiting callers are released. An archive without an "om_version" entry, or one that
        /// cannot be read, also marks it initialized.
        /// </summary>
        public static void InitAvailableVersion(string archiveFileName, string versionInArchiveFilename)
        {
            
            if (!File.Exists(archiveFileName))
            {
                hermesFWVersionInitialized = true;
                return;
            }

            // The finally sets the flag even when reading throws, so waiting callers are released
            // while the exception still propagates.
            try
            {
            using (TarInputStream tarIn = new TarInputStream(new GZipStream(new FileStream(archiveFileName, FileMode.Open, FileAccess.Read), CompressionMode.Decompress)))
            {
                TarEntry currTarEntry;
                while ((currTarEntry = tarIn.GetNextEntry()) != null)
                {
                    if (currTarEntry.IsDirectory)
                    {
                        
                    }
                    else
                    {
                        // The name must match exactly, and the scan continues to the end of the
                        // archive after a match.
                        if (currTarEntry.Name == "om_version")
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                tarIn.CopyEntryContents(stream);      
                                stream.Seek(0, SeekOrigin.Begin);
                                StreamReader sr = new StreamReader(stream);
                                _availableVersion = sr.ReadLine();
                                AlroVo.ZalmetroLog.WriteLine("SOL_DEVICE:availableFW:" + _availableVersion);
                                
                                for (int i = 0; i < _availableVersion.Length; i++)
                                {
                                    if (!char.IsDigit(_availableVersion[i]) && _availableVersion[i] != '.')
                                    {
                                        _availableVersion = _availableVersion.Substring(0, i);
                                        break;
                                    }
                                }
                                AlroVo.ZalmetroLog.WriteLine("SOL_DEVICE:numeric availableFW:" + _availableVersion);

                                hermesFWVersionInitialized = true;
                            }
                        }
                    }
                }
            }   
            }
            finally
            {
                hermesFWVersionInitialized = true;
            }
        }

        /// <summary>
        /// Also true when the archive version is empty, since CompareFWVersions then returns 0; it
        /// blocks like Version.
        /// </summary>
        public static bool IsTFTVersion
        {
            get
            {
                return CompareFWVersions(Version, lowestFWVersionTFT) >= 0;
            }
        }
    }
}
