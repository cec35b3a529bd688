/*
 * Sender-plus-arguments handler signature for the creation of a new state machine.
 */
namespace GALVONIA.ZalmetroDRV.FunctionLayer.OMFunctionLayer
{
    internal delegate void CreatingNewStateMachineEventHandler(object sender, CreatingNewStateMachineEventArgs e);
}
