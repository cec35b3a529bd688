using System;
using System.Threading;
using Galvonia.AlroVo ;

namespace Galvonia.DordaDex.EldaTor
{
    /// <summary>
    /// Wraps a timer user so its elapsed callback runs on the given SynchronizationContext rather
    /// than the timer's thread.
    /// </summary>
    class SyncContextTimerUser : IOmanTimerUser
    {
        IOmanTimerUser _omanTimerUser;
        SynchronizationContext _context;

        public SyncContextTimerUser(IOmanTimerUser omanTimerUser, SynchronizationContext context)
        {
            _context = context;
            _omanTimerUser = omanTimerUser ;
        }

        #region IOmanTimerUser Members

        public void OmanTimerElapsed(int callbackArg)
        {
           // Post is asynchronous, so this returns before the wrapped call runs. If the wrapped
           // call throws, ActionFinished is not raised.
           _context.Post((object o) =>
                         {
                             if (ActionStarted != null) ActionStarted(this, EventArgs.Empty);
                             _omanTimerUser.OmanTimerElapsed((int)o);
                             if (ActionFinished != null ) ActionFinished(this, EventArgs.Empty);
                         },callbackArg);
        }
        public event EventHandler<EventArgs> ActionStarted;
        public event EventHandler<EventArgs> ActionFinished;

        public string LogId
        {
            get { return _omanTimerUser.LogId ; }
        }

        #endregion
    }
}
