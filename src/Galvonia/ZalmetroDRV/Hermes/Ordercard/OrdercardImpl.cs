/*
 * Forwards ordercard commands and results between callers and the ordercard part of a device's
 * service. Enable and Disable pass straight through. Each ResultReceived from the device service
 * is re-raised on this object's own event with the same event data and this object as sender. The
 * subscription made in the constructor lasts until Dispose removes it.
 */
using System;
using GALVONIA.ZalmetroDRV.Devices.Hermes;

namespace GALVONIA.ZalmetroDRV.Hermes.Ordercard
{
    class OrdercardImpl : IOrdercard, IDisposable
    {
        private readonly HermesDevice _device;

        public OrdercardImpl(HermesDevice device)
        {
            this._device = device;
            this._device.DeviceService.Ordercard.ResultReceived += new EventHandler<ResultEventArgs>(Ordercard_OrdercardEnabled);
        }

        private void Ordercard_OrdercardEnabled(object sender, ResultEventArgs e)
        {
            if (_OrdercardEnabled != null)
            {
                _OrdercardEnabled(this, e);
            }
        }

        #region IOrdercard Members

        public void Enable(byte timeout)
        {
            _device.DeviceService.Ordercard.Enable(timeout);
        }

        public void Disable()
        {
            _device.DeviceService.Ordercard.Disable();
        }

        private EventHandler<ResultEventArgs> _OrdercardEnabled;

        /// <summary>
        /// Event which is raised when ReadOrdercard successfully read the card or when it timed out
        /// </summary>
        public event EventHandler<ResultEventArgs> ResultReceived
        {
            add { _OrdercardEnabled += value; }
            remove { _OrdercardEnabled -= value; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Removing a newly created delegate works because delegates for the same method and
            // target compare equal.
            this._device.DeviceService.Ordercard.ResultReceived -= new EventHandler<ResultEventArgs>(Ordercard_OrdercardEnabled);
        }

        #endregion

    }
}
