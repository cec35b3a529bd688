/*
 * SOL device contract plus two enums, for display variant and screenshot format. ISol extends the
 * Hermes device with resource and data checksums, and with Bluetooth, messaging, order card,
 * cryptography, file IO, setup and device services. It also adds reader availability flags,
 * restart and user-data erase, and session identity and running time.
 */
using System;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Messaging;
using GALVONIA.ZalmetroDRV.Hermes.Ordercard;
using GALVONIA.ZalmetroDRV.Hermes.Bluetooth;
using GALVONIA.ZalmetroDRV.Hermes.Diagnostics;
using GALVONIA.ZalmetroDRV.Hermes.Cryptography;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using GALVONIA.ZalmetroDRV.Hermes.Maintenance;
using GALVONIA.ZalmetroDRV.Hermes.DeviceService;

namespace GALVONIA.ZalmetroDRV.Hermes
{
    internal enum SolDisplayType
    {
        SolT = 0, 
        SolO = 1,
    }

    /// <summary>
    /// Screenshot formats start at 1; zero is not defined.
    /// </summary>
    internal enum ScreenshotType
    {
        Bmp = 1,
        Png = 2,
    }

    internal interface ISol: IHermesDevice
    {
        int ResourceChecksum { get; }

        int DataChecksum { get; }

        IBluetooth Bluetooth { get; }
        IMessaging Messaging { get; }
        IOrdercard OrderCard { get; }
        ICryptography Cryptography { get; }


        /// <summary>
        /// Availability flags for the two readers that DeviceService exposes as MSR and NFC.
        /// </summary>
        bool IsMSRReaderAvailable { get; }
        bool IsNFCReaderAvailable { get; }

        SolDisplayType DisplayType { get; }


        /// <summary>
        /// Restart and erase are fire-and-forget calls that return no result.
        /// </summary>
        void RestartSol();
        void EraseUserData();

        IFileIO FileIO { get; }
        ISetup Setup { get; }
        IDeviceService DeviceService { get; }

        /// <summary>
        /// Returns a unique session ID for each SOL restart
        /// </summary>
        int SessionID { get; }

        /// <summary>
        /// Returns the running time in milliseconds since last SOL restart.
        /// </summary>
        UInt32 SessionTime { get; }
    }
}
