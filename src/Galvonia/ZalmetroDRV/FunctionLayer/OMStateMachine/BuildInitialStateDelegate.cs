using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.State.GenericStateMachine;

namespace GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine
{
    /// <summary>
    /// A factory delegate that creates the first state of the
    /// state machine.  The state factory is called once
    /// for each find state machine after either a find, or an
    /// new (PowerOn) telegram.
    ///
    /// </summary>
    /// <remarks>
    /// This is the equivalent to a classic factory pattern, but using
    /// delegates
    /// </remarks>
    internal delegate IState BuildInitialStateDelegate(IDevice device, IStateContext context);
}
