using System.Collections;
using System.Collections.Generic;
using System.Threading;
using GALVONIA.ZalmetroDRV.Utils;
using NLog;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    /// <summary>
    /// Thread class for TelegramSenders.
    /// This class takes care of send requests and receiving Acks and Naks.
    /// </summary>
    internal class TelegramSendWorker
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.ProtocolLayer.ProtocolHandler");

        private volatile bool _quit = false;
        
        private Thread _workerThread;
        private AutoResetEvent _event;
        private Queue<WorkItem> _work = new Queue<WorkItem>();
        private ITelegramSenderRepository _repository;

        private volatile bool _timerFired = false;

        public void Init( ITelegramSenderRepository repos )
        {
            _repository = repos;
            _event = new AutoResetEvent(false);
            _workerThread = new Thread( new ThreadStart( ThreadStart ) );
            _workerThread.Name = "TelegramSendWorker";
            _workerThread.Start();
        }

        public void Close()
        {
            // _quit is set before the event is signalled, so the woken worker sees it and leaves
            // both loops. Items still queued at that point are not executed.
            _quit = true;
            if( _event != null )
            {
                _event.Set();
                if( _workerThread != null )
                {
                    // Join waits for the item in progress to finish. If Close is called from the
                    // worker thread itself, for example inside a sender callback, this Join never
                    // returns.
                    _workerThread.Join();
                    _workerThread = null;
                }
                // The event is closed only after the thread has ended. Send, ReceivedAck,
                // ReceivedNak or TimerFired called after Close will use a closed handle.
                _event.Close();
            }
        }

        /// <summary>
        /// Put a new Telegram to send in the worker queue.
        /// </summary>
        /// <param name="tele">The Telegram to send</param>
        public void Send( ITelegram tele )
        {
            lock( _work )
            {
                _work.Enqueue( new SendWorkItem(_repository, tele) );
            }
            // Set is outside the lock. The worker takes the lock before it looks at the queue, so
            // an item enqueued here is still found on the next pass.
            _event.Set();
        }

        /// <summary>
        /// Put a new ACK item in the workers queue.
        /// </summary>
        /// <param name="snr">Serial number of the Galvonia the ACK is from.</param>
        /// <param name="telNr">Telegram number of the Telegram that is acknowledged.</param>
        public void ReceivedAck( int snr, int telNr )
        {
            lock( _work )
            {
                _work.Enqueue( new AckWorkItem(_repository, snr, telNr) );
            }
            _event.Set();
        }

        /// <summary>
        /// Put a new NAK item in the workers queue.
        /// </summary>
        /// <param name="snr">Serial number of the Galvonia the NAK is from.</param>
        /// <param name="telNr">Telegram number of the Telegram that is negatively acknowledged.</param>
        /// <param name="reason">The reason for the NAK.</param>
        public void ReceivedNak( int snr, int telNr, NakReason reason )
        {
            lock( _work )
            {
                _work.Enqueue( new NakWorkItem(_repository, snr, telNr, reason) );
            }
            _event.Set();
        }

        /// <summary>
        /// Body of the worker thread. Every work item and every sender TimerFired call runs here,
        /// one at a time, so a sender never sees two of these calls at once from this worker.
        /// </summary>
        private void ThreadStart()
        {
            _logger.Debug("TelegramSendWorker started");
            while( ! _quit )
            {
                // AutoResetEvent holds one signal, so several Set calls made before this wait
                // collapse into one wake-up. The inner loop below therefore drains the whole queue
                // instead of taking a single item per signal.
                _event.WaitOne();
                
                /* A number of scenarios could lead to a thread-switch:
                 * 1) Execution of work items leads (directly or indirectly) to a callback from sendercode to receiver code.
                 *    In this case the receiver could decide the repeat the action. This would signal tswa_event allowing
                 *    the outer while loop to run the next time it gets a thread-switch from the OS.
                 * 2) The receiver might call Connect() or Send() while tswa has switched back to the main thread outside the
                 *    while loop. Since the loop is outside the work-item-handling, the _event would not be reset and the thread
                 *    would block
                 * By extracting the work-item-handling before checking if there's any work, it is ensured that the while loop
                 * can be run any time tswa switches back to the main thread.
                */
                while( ! _quit )
                {
                    WorkItem item;
                    // Only the dequeue is under the lock. Execute runs outside it, so a sender
                    // that calls Send, ReceivedAck or ReceivedNak from inside Execute can enqueue
                    // without deadlocking.
                    lock( _work )
                    {
                        if( _work.Count == 0 ){ break; }
                        item = (WorkItem)_work.Dequeue();
                    }
                    item.Execute();
                }
                
                // If there's no reason to quit, check if the timer fired. The timer-signal-value will be reset.
                if( _quit == false && _timerFired )
                {
                    // The flag is cleared before the senders run. A TimerFired arriving during the
                    // loop sets it again and is handled on the next pass.
                    _timerFired = false;
                    IEnumerable<ITelegramSender> list = _repository.GetSenderList();
                    foreach( ITelegramSender sender in list )
                    {
                        sender.TimerFired();
                    }
                }
            }
            _logger.Debug("TelegramSendWorker ended");
        }

        /// <summary>
        /// Only sets a flag and signals the worker. The sender timer callbacks then run on the
        /// worker thread and not on the caller's thread.
        /// </summary>
        public void TimerFired()
        {
            _timerFired = true;
            _event.Set();
        }

        #region Work items used in the TelegramSendworker

        private abstract class WorkItem
        {
            public abstract void Execute();
        }

        /// <summary>
        /// Workitem for item requesting the sender to send a Telegram to an Galvonia.
        /// Communication between RouterDevice and Router(Sender).
        /// </summary>
        private class SendWorkItem : WorkItem
        {
            private readonly ITelegram _tele;
            private readonly ITelegramSenderRepository _repos;

            public SendWorkItem(ITelegramSenderRepository repos, ITelegram tele)
            {
                this._repos = repos;
                this._tele = tele;
            }

            public override void Execute()
            {
                // Senders are looked up by serial number when the item executes, not when it is
                // queued. A telegram for a serial number with no sender at that moment is dropped.
                ITelegramSender sender = _repos.GetTelegramSender( _tele.SerialNumber );
                if( sender != null )
                {
                    sender.Send( _tele );
                }
                
            }
        }

        /// <summary>
        /// Workitem for item containing an Ack to a telegram.
        /// The item will search for the correct sender and forward the ACK to it.
        /// Communication between RouterDevice and Router(Sender).
        /// </summary>
        private class AckWorkItem : WorkItem
        {
            private readonly int _snr;
            private readonly int _telNr;
            private readonly ITelegramSenderRepository _repos;

            public AckWorkItem(ITelegramSenderRepository repos, int snr, int telNr )
            {
                this._repos = repos;
                this._snr = snr;
                this._telNr = telNr;
            }

            public override void Execute()
            {
                // An ACK from an unknown serial number is ignored.
                ITelegramSender sender = _repos.GetTelegramSender( _snr );
                if( sender != null )
                {
                    sender.ReceivedAck( _telNr );
                }
            }
        }

        /// <summary>
        /// Workitem for item containing a Nak to a telegram.
        /// The item will search for the correct sender and forward the NAK to it.
        /// Communication between RouterDevice and Router(Sender).
        /// </summary>
        private class NakWorkItem : WorkItem
        {
            private readonly int _snr;
            private readonly int _telNr;
            private readonly NakReason _reason;

            private readonly ITelegramSenderRepository _repos;
            
            public NakWorkItem(ITelegramSenderRepository repos, int snr, int telNr, NakReason reason )
            {
                this._repos = repos;
                this._snr = snr;
                this._telNr = telNr;
                this._reason = reason;
            }

            public override void Execute()
            {
                ITelegramSender sender = _repos.GetTelegramSender( _snr );
                if( sender != null )
                {
                    sender.ReceivedNak( _telNr, _reason );
                }
            }
        }

        #endregion
    }
}
