namespace GALVONIA.State.GenericStateMachine
{
    using System;

    /// <summary>
    /// Manages the state execution.
    /// </summary>
    internal class GenericStateContext : IStateContext
    {
        private object _contextData;
   
        /// <summary>
        /// The current state.
        /// </summary>
        protected IState _curState = null;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericStateContext"/> class with the initial state to null.
        /// </summary>
        public GenericStateContext()
        {
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="GenericStateContext"/> class with the specified initial state.
        /// </summary>
        /// <param name="initialState">The initial state of the state context.</param>
        public GenericStateContext(IState initialState)
        {
            // The initial state is entered straight away, so its Load handlers run inside this
            // constructor before a derived constructor body has run.
            ExecuteTransition(initialState);
        }

        #endregion

        #region Properties
	
        /// <summary>
		/// Gets or sets the context data.
        /// </summary>
        public object Tag
        {
            get { return _contextData; }
            set { _contextData = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called after the current state has been left and before the new state is entered.
        /// </summary>
        /// <param name="oldState">The old state porvided to the called operation.</param>
        /// <param name="nextState">The new state porvided to the called operation.</param>
        protected virtual void OnStateLeft(IState oldState, IState nextState)
        {
        }

        /// <summary>
        /// Transits the current state to the provided state.
        /// </summary>
        /// <param name="newState">The new state.</param>
        /// <exception cref="ArgumentNullException"><paramref name="newState"/> is null.</exception>
        /// <seealso cref="IStateContext.ExecuteTransition(IState)"/>
        public virtual void ExecuteTransition(IState newState)
        {
            // A null state is rejected, so once a state is set the context never drops back to
            // having no current state.
            if (newState == null) 
                throw new ArgumentNullException("newState");

            if (_curState != null)
            {
                // The old state is left before OnStateLeft and before the new state is entered, so
                // at most one state is active at a time.
                if (_curState != null) _curState.Leave();
            }

            // When this runs, oldState has been left and nextState is not yet entered; oldState is
            // null on the first transition.
            OnStateLeft(_curState, newState);

            _curState = newState;
            if (_curState != null)
                _curState.Enter(this);
        }

        #endregion
    }
}
