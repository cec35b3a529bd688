namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    /// <summary>
    /// A device reached through a routing device. Every query on it completes through a callback
    /// instead of returning a value.
    /// </summary>
    internal interface INetworkDevice
    {
        int SerialNumber { get; }
        /// <summary>
        /// Get the version of a device that is connected to the Network via the Routing Device.
        /// This Operation is asynchronous. The delegate function 'callback' will be called as soon
        /// the operation is finished.
        /// </summary>
        /// <param name="callback">Callback function that gets called when the result is ready.</param>
        void GetVersion(GetVersionCallback callback);

        /// <summary>
        /// Get the Channel Number a device that is connected to the Network via the Routing Device.
        /// This Operation is asynchronous. The delegate function 'callback' will be called as soon
        /// the operation is finished.
        /// </summary>
        /// <param name="callback">Callback function that gets called when the result is ready.</param>
        void GetChannelNumber(GetChannelNumberCallback callback);

        /// <summary>
        /// Reset a Device that is connected via the Network
        /// </summary>
        void Reset();

        /// <summary>
        /// Type reported by the device on the network, which may differ from the type of the
        /// routing device.
        /// </summary>
        GALVONIADeviceType DeviceType { get; }
    }
}
