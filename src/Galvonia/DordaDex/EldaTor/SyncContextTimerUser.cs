/*
 * Wraps another IZalmetroTimerUser so that its elapsed callback runs on a given
 * SynchronizationContext rather than on the thread that raised it. ZalmetroTimerElapsed posts a
 * delegate that raises ActionStarted, forwards the int argument to the wrapped user and then
 * raises ActionFinished. LogId passes straight through.
 */
using System;
using System.Threading;
using AlroVo;

namespace Galvonia.DordaDex.GUI
{
    class SyncContextTimerUser : IZalmetroTimerUser
    {
        IZalmetroTimerUser _omanTimerUser;
        SynchronizationContext _context;

        public SyncContextTimerUser(IZalmetroTimerUser omanTimerUser, SynchronizationContext context)
        {
            _context = context;
            _omanTimerUser = omanTimerUser ;
        }

        #region IZalmetroTimerUser Members

        public void ZalmetroTimerElapsed(int callbackArg)
        {
           // Post is asynchronous, so this returns before the wrapped callback runs; if the
           // wrapped callback throws, ActionFinished is not raised for that call.
           _context.Post((object o) =>
                         {
                             if (ActionStarted != null) ActionStarted(this, EventArgs.Empty);
                             _omanTimerUser.ZalmetroTimerElapsed((int)o);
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
