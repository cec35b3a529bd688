/*
 * Carries one received command block to handlers such as the frontend's decoder, which routes the
 * block by its ID.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.Commands;


namespace GALVONIA.ZalmetroDRV.Hermes
{
    internal class ReceivedCommandBlockEventArgs : EventArgs
    {
        private ICommandBlock _block;

        internal ReceivedCommandBlockEventArgs(ICommandBlock block)
        {
            _block = block;
        }

        public ICommandBlock Block
        {
            get { return _block; }
        }
    }
}
