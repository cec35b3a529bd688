/*
 * Context of a state machine, holding a free-form Tag and switching the machine to a new state.
 */
namespace GALVONIA.State.GenericStateMachine
{
    internal interface IStateContext {
        object Tag { get; set; }
        void ExecuteTransition(IState newState);
    }
}
