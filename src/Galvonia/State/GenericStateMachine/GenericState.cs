using System;

namespace GALVONIA.State.GenericStateMachine
{
    /// <summary>
    /// Represents the runtime state of an object.
    /// </summary>
    internal class GenericState : IState
    {
        private IStateContext _stateContext;

        #region Event handling

        /// <summary>
        /// Occurs when this state is entered.
        /// </summary>
        public event EventHandler Load;

        /// <summary>
        /// Occurs when this state is left.
        /// </summary>
        public event EventHandler Unload;

        #endregion
        
        /// <summary>
        /// Execute the state.
        /// </summary>
        /// <param name="parent">The parent state of the state.</param>
        /// <remarks>
        /// This method calls the <see cref="IStateContext.ExecuteTransition"/> method of the context of the parent 
        /// state with this state as parameter.
        /// </remarks>
        public void Execute(IState parent)
        {
            // Only a GenericState has a Context, so any other parent cannot route the transition
            // and an exception is thrown.
            GenericState genericState = parent as GenericState;
            if (genericState != null)
                genericState.Context.ExecuteTransition(this);
            else
                throw new System.Exception("The parent state is not derive from GenericState!");
        }

        /// <summary>
        /// Gets the state context.
        /// </summary>
        /// <value>The state context.</value>
        public IStateContext Context
        {
            get { return _stateContext; }
        }

        #region Internal methods

        /// <summary>
        /// Enters this state. Is called from the environment.
        /// </summary>
        /// <param name="context">The state context.</param>
        public void Enter(IStateContext context)
        {
            // The context is set before Load is raised, so Load handlers can already reach Context
            // and the data held in its Tag.
            _stateContext = context;
            OnLoad();
        }

        /// <summary>
        /// Executes the <see cref="Load"/> event.
        /// </summary>
        internal virtual void OnLoad()
        {
            if (Load != null)
                Load(this, new EventArgs());
        }

        /// <summary>
        /// Leaves this state. Is called from the environment.
        /// </summary>
        public void Leave()
        {
            // Unload is raised while the context is still set, so handlers can read it; afterwards
            // Context returns null until the next Enter.
            OnUnload();
            _stateContext = null;
        }

        /// <summary>
        /// Executes the <see cref="Unload"/> event.
        /// </summary>
        internal virtual void OnUnload()
        {
            if (Unload != null)
                Unload(this, new EventArgs());
        }

        #endregion
    }
}
