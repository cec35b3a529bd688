/*
 * Event data that pairs a device with its state context. The serial number and device type are
 * read from the device on each access rather than copied when the object is built, so a device
 * must be given.
 */
using System;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.State.GenericStateMachine;

namespace GALVONIA.ZalmetroDRV.FunctionLayer
{
    class CreatingNewStateMachineEventArgs : EventArgs
    {
        private IStateContext _context;
        private IDevice _device;

        internal CreatingNewStateMachineEventArgs(IDevice device, IStateContext context)
        {
            _device = device;
            _context = context;
        }

        public int DeviceSerialNumber
        {
            get { return _device.SerialNumber; }
        }

        public GALVONIADeviceType DeviceType
        {
            get { return _device.DeviceType; }
        }

        public IDevice Device
        {
            get { return _device; }
        }

        public IStateContext Context
        {
            get { return _context; }
        }
    }
}
