/*
 * Minimal log sink that takes one text message per call.
 */
namespace EldaTor.Columbus { 
    internal interface ILog {
        void Write( string message );
    }
}
