/*
 * Two implementations of IFunctionLayer that put an OM communication channel and a Hermes channel
 * behind one interface and handle their start and disposal. FunctionLayerImpl holds a data client
 * and a data server, re-raises the client's events with itself as the sender, and offers no Hermes
 * channel. FunctionLayerLocalOnly receives both channels through its constructor, starts those
 * that implement IStartable, and disposes them together.
 */
using System;
using NLog;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.DataLayer;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

using GALVONIA.ZalmetroDRV.Utils.Hermes;


namespace GALVONIA.ZalmetroDRV.FunctionLayer.OMFunctionLayer
{
    /// <summary>
	/// This class implements the main components of the GALVONIADrv library.
	/// </summary>
    [Obsolete("Only local version FunctionLayerLocalOnly used now")]
    internal class FunctionLayerImpl : IFunctionLayer
	{
		IDataClient _omClient = null;
        IDataServer _omServer = null;

		public event EventHandler Connected;

		public event EventHandler<ErrorProviderEventArgs> ErrorProvider;

        /// <summary>
        /// Re-raises the client's Connected event with this layer as the sender, so subscribers
        /// never see the inner client; with no subscriber nothing happens.
        /// </summary>
        void _omClient_Connected(object sender, EventArgs e)
        {
            if (Connected != null)
                Connected(this, e);
        }

        /// <summary>
        /// Forwards client errors the same way, keeping the original event arguments and replacing
        /// only the sender.
        /// </summary>
        void _omClient_ErrorProvider(object sender, ErrorProviderEventArgs e)
        {
            if (ErrorProvider != null)
                ErrorProvider(this, e);
        }

        public IOMComm Comm
        {
            // Exposes the data client itself as the OM channel.
            get { return _omClient; }
        }

        public IHermesComm HermesComm
        {
            get
            {
                // This layer has no Hermes channel, so callers always get null.
                return null;
            }
        }
		
        public void Start()
        {
        }

		public void Dispose()
		{
            _omClient.Dispose();
            _omServer.Dispose();
		}
    }




    /// <summary>
	/// This class implements the main components of the GALVONIADrv library.
	/// </summary>
    [Obsolete]
    internal class FunctionLayerLocalOnly : IFunctionLayer
    {
        IOMComm _omProt;
        IHermesComm _hermesComm;

        internal FunctionLayerLocalOnly(IOMComm omNetworkConnection, IHermesComm hermesComm)
        {
            _omProt = omNetworkConnection;
            _hermesComm = hermesComm;
        }

        public IOMComm Comm
        {
            get { return _omProt; }
        }

        public IHermesComm HermesComm
        {
            get { return _hermesComm; }
        }

        public void Start()
        {
            // Hermes is started before OM, and a channel that does not implement IStartable is
            // left as it is.
            IStartable startable = _hermesComm as IStartable;
            if (startable != null)
                startable.Start();

            startable = _omProt as IStartable;
            if (startable != null)
                startable.Start();
        }

        public void Dispose()
        {
            // IOMComm is not necessarily disposable, so Comm is disposed only through an
            // IDisposable check, and a null channel is skipped.
            if (Comm != null)
            {
                if (Comm is IDisposable)
                    ((IDisposable)Comm).Dispose();
            }

            if (_hermesComm != null)
            {
                _hermesComm.Dispose();
            }
        }
    }
}
