/*
 * Holds a service's target device and type and routes traffic for it. DecodeReceivedComandBlock
 * accepts only raw blocks whose ServiceId matches the type, wraps them in a CommandBlock and
 * raises ReceivedCommandBlock. AddCommand queues outgoing data through Commands with block id 0.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.Hermes
{
    internal abstract class ServiceBase : IHermesService
    {
        private IHermesDevice _target = null;
        private HermesService _service;

		public event EventHandler<ReceivedCommandBlockEventArgs> ReceivedCommandBlock;

        internal ServiceBase(IHermesDevice target, HermesService serviceType)
        {
            _target = target;
            _service = serviceType;
        }

		/// <summary>
		/// Device stays null with this constructor, so the base Commands getter and AddCommand work
		/// only if a subclass overrides Commands.
		/// </summary>
		internal ServiceBase(HermesService serviceType)
		{
			_service = serviceType;
		}

		public HermesService ServiceType
		{
			get { return _service; }
		}

        public IHermesDevice Device
        {
            get { return _target; }
        }

	    /// <summary>
	    /// Liefert ein Command-Interface, über welches alle Kommandos in eine zentrale Warteschlage abgelegt werden.
	    /// </summary>
	    public virtual IHermes Commands
        {
            get { return this.Device.Commands; }
        }

        public bool DecodeReceivedComandBlock(RawCommandBlock commandBlock)
        {
			// Returning false lets the caller offer the block to other services.
			if (commandBlock.ServiceId == (int)ServiceType)
			{
				CommandBlock block = new CommandBlock(commandBlock);
				this.ReceivedCommandBlock(this, new ReceivedCommandBlockEventArgs(block));
				return true;
			}
			else
				return false;
        }

		protected void AddCommand(GALVONIA.ZalmetroDRV.Utils.ICommand cmd)
		{
			// Block id 0 addresses the service itself, and the command's Sensitive flag is passed
			// on unchanged.
			Commands.AddCMDBlock((int)_service, 0, cmd.Sensitive, cmd);
		}

		protected void AddCommand(System.Collections.Generic.IList<byte> data)
		{
			AddCommand(GALVONIA.ZalmetroDRV.ProtocolLayer.ProtocolFactory.CreateCommand(data));
		}

		#region Dispose
		public virtual void Dispose()
		{
			// Dropping all subscribers stops this object from forwarding further received blocks
			// to them.
			ReceivedCommandBlock = null;
		}
		#endregion

	}
}
