namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// The port the program listens on for the handhelds.
    /// </summary>
    internal static class HostPort
    {
        internal const int MinPort = 1;
        internal const int MaxPort = 65535;

        /// <summary>
        /// True for a usable TCP/UDP port number, 1 to 65535.
        /// </summary>
        internal static bool CheckValidity(int port)
        {
            return port >= MinPort && port <= MaxPort;
        }
    }
}
