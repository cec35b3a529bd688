using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Maintenance
{
    /// <summary>
    /// The maintenance service: firmware update steps, restart, erase and the messages of the
    /// messaging subsystem.
    /// </summary>
    internal interface IMaintenance : IHermesService
    {
        void StartUpdateDownload();
        void UpdateDownloadFinished(string path);
        void AbortUpdateDownload(byte reason);
        void UpdateDownloadProgress(byte percent);
        void RestartSol();
        void EraseUserData();

        void EnableMessaging();
        void SendMessage(string sender, string message);
        void SendMessage(ushort id, string sender, string message);
        event EventHandler<ReceivedMessageEventArgs> MessageReceived;
        event EventHandler<MessageConfirmedByDeviceEventArgs> MessageConfirmedByDevice;
    }

    /// <summary>
    /// The setup dialogs on the device.
    /// </summary>
    internal interface ISetup
    {
        void ShowSetup(SetupDialog dialog);
        void HideSetup();
        event EventHandler<SetupExitedEventArgs> SetupExited;
    }

    internal enum SetupDialog
    {
    }

    internal enum SetupExitMode : byte
    {
        Cancelled = 0
    }

    internal enum EpromAction : byte
    {
    }

    internal enum GetBrightnessStatus : uint
    {
    }
}
