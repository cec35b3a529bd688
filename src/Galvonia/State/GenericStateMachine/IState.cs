/*
 * State in a state machine that is entered with a context, executed with its parent state, and
 * then left.
 */
namespace GALVONIA.State.GenericStateMachine {
    internal interface IState {
        IStateContext Context { get; }

        void Execute(IState parent);

        void Enter(IStateContext context);

        void Leave();
    }
}
