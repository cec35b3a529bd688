/*
 * Declares two shared string constants: a text file name and a separator.
 */
using AlroVo;

namespace CollectFirmware
{
    public class FWNetworkDevices
    {
        public const string VersionsFile = "nw_devices_versions.txt";
        public const string Separator = ":";
    }
}
