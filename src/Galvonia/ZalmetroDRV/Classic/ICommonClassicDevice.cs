/*
 * Two interfaces for classic devices. The outer one exposes the serial number, a tag, the text
 * encoding and a BeginInvoke/EndInvoke pair. It also offers raw byte or GM-formatted writes,
 * followed by Transmit. The internal one extends it with a power-on event, power-on and telegram
 * processing, and an internal send path for type 0 telegrams.
 */
using System;
using System.Text;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Classic
{
    internal interface ICommonClassicDeviceInternal : ICommonClassicDevice
    {
        event EventHandler<ReceivedTelegramEventArgs> ReceivedPowerOn;
        void ProcessPowerOn(ITelegramType0 type0Tele);
        void ProcessTelegram(ITelegramType0 type0Tele);
        void SendInternal(ITelegramType0 telegram);
    }
    internal interface ICommonClassicDevice : IDisposable
    {
        event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;
        int SerialNumber { get; }
        Object Tag { get; set; }
        Encoding UsedEncoding { get; set; }
        IAsyncResult BeginInvoke(Delegate method, params Object[] args);
        Object EndInvoke(IAsyncResult asyncResult);
        void WriteSequence(params Byte[] data);
        /// <summary>
        /// Write formated string with GM-Format to the device. Use this Mehtod for sending GM-Tel
        /// </summary>
        /// <param name="format">GM-Formated string</param>
        /// <param name="args">paramters</param>
        void Write(String format, params Object[] args);
        bool Transmit();
        /// <summary>
        /// Overload that takes an instruction byte beside the parameterless Transmit; both report
        /// success as a bool.
        /// </summary>
        bool Transmit(byte instr);
    }
}
