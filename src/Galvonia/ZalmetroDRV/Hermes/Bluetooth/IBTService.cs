using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Abstracted interface for bluetooth services
    /// </summary>
    interface IBTService
    {
        /// <summary>
        /// Returns the type of of the BT Service
        /// </summary>
        BTServiceType BTServiceType { get;}

        /// <summary>
        /// provides an container specific unique id;
        /// </summary>
        int ID {get;}
    }
}
