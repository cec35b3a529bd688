/*
 * Contract for a Columbus driver that reports the board model, given whether routing mode is on,
 * and writes firmware read from Intel HEX text while reporting progress by stage.
 */
using System.IO;
using System.IO.Ports;
using UseRadPCInterfaceNamespace;

namespace EldaTor.Columbus { 
    public interface IColumbusDriver {
        ColumbusType GetColumbusType( bool isColumbusRoutingMode );

        void UpgradeColumbus( StreamReader intelHexSource, ProgressUpdate progressDelegate );
        void UpgradeColumbus( StreamReader intelHexSource, PercentProgressUpdate progressDelegate );
    }

    /// <summary>
    /// The detailed callback adds the bytes processed and the total bytes next to the percent.
    /// </summary>
    public delegate void ProgressUpdate( int percent, int byteProcessed, int totalBytes, UpgradeStage stage );
    public delegate void PercentProgressUpdate( int percent, UpgradeStage stage ); 

    public enum UpgradeStage
    {
        WriteFlash,
        VerifyFlash
    };
}
