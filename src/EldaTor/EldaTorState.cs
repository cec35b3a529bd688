using System.IO.Ports;
using System.Net.Sockets;
using AlroVo;

using GALVONIA.WelraNor.Classic;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Devices.Classic;
using OPENMAN.OmanDRV.Classic;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor;
using GALVONIA.WelraNor.Telegrams;
using GALVONIA.WelraNor.Telegrams.Classic;

namespace EldaTor
{
    /// <summary>
    /// Library connection states carried by EldaTorStateChangedEventArgs; serial and IP connections
    /// each have their own ready state.
    /// </summary>
    public enum EldaTorState
    {
        EldaTor_NotInitialized,
        EldaTor_ReadySerial,
        EldaTor_ConnectingIP,
        EldaTor_ReadyIP,
        EldaTor_Disconnecting,
        EldaTor_Disconnected
    }
}
