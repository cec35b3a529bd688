/*
 * Takes received telegrams and command blocks together with the callback for each and posts them
 * for delivery; it reports errors through ErrorProvider and is disposable.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.Utils
{
    internal interface IInputDataSynchronizationContext : IDisposable
    {
        event EventHandler<ErrorProviderEventArgs> ErrorProvider;

        void PostTelegram(TelegramReceivedCallback callback, ITelegramType0 telegram);
        void PostCommandBlocks(CommandBlocksReceivedCallback callback, int sourceId,
            IEnumerable<RawCommandBlock> commandBlocks);
    }
}
