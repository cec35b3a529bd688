/*
 * Per-device store for a state machine. It holds named OM states, a settable power-on state and a
 * string-keyed bag of arbitrary data. Each OM state is bound to a classic device and processes
 * received telegrams.
 */
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.State.GenericStateMachine;

namespace GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine
{
    internal interface IDeviceDataRepository
    {
        IDictionary<string, IOMState> States { get; }
        IOMState PowerOn { get; set; }

        IDictionary<string, object> Data { get; }
    }
    internal interface IOMState : IState
    {
        IClassicDevice Device { get; set; }
        void ProcessReceivedTelegram(ITelegram tele);
    }
}
