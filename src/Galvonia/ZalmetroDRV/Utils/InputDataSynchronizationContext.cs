using System;
using System.Collections.Generic;
using System.Threading;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.Utils
{
    /// <summary>
    /// Runs every callback for received data on one thread of its own, in the order posted, so
    /// the device repository is only ever changed from that thread. A callback that throws is
    /// reported through ErrorProvider.
    /// </summary>
    internal class InputDataSynchronizationContext : IInputDataSynchronizationContext
    {
        private readonly Queue<Action> _work = new Queue<Action>();
        private readonly Thread _thread;
        private bool _disposed;

        public event EventHandler<ErrorProviderEventArgs> ErrorProvider;

        public InputDataSynchronizationContext()
        {
            _thread = new Thread(Run);
            _thread.Name = "InputDataSynchronizationContext";
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void PostTelegram(TelegramReceivedCallback callback, ITelegramType0 telegram)
        {
            Post(delegate { callback(telegram); });
        }

        public void PostCommandBlocks(CommandBlocksReceivedCallback callback, int sourceId, IEnumerable<RawCommandBlock> commandBlocks)
        {
            Post(delegate { callback(sourceId, commandBlocks); });
        }

        private void Post(Action action)
        {
            lock (_work)
            {
                if (_disposed) return;
                _work.Enqueue(action);
                Monitor.Pulse(_work);
            }
        }

        private void Run()
        {
            while (true)
            {
                Action action;
                lock (_work)
                {
                    while (_work.Count == 0 && !_disposed)
                        Monitor.Wait(_work);
                    if (_disposed) return;
                    action = _work.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    if (ErrorProvider != null)
                        ErrorProvider(this, new ErrorProviderEventArgs(ex));
                }
            }
        }

        public void Dispose()
        {
            lock (_work)
            {
                _disposed = true;
                Monitor.Pulse(_work);
            }
            if (Thread.CurrentThread != _thread)
                _thread.Join();
        }
    }
}
