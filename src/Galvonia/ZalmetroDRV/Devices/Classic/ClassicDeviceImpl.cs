using System;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Classic.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using NLog;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// Implementation of Device.
	/// This class should be used for all classic (not programeble) devices.
	/// Derived classes should implement device specific functions like 
	/// the Transmit() implementation.
	/// </summary>
	internal class ClassicDeviceImpl : DeviceImpl, IClassicDevice, IDisposable
	{
		//logger for logging data to a protokoll file (especially byte[]-casting is logged)
		private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.OMDeviceManagement.ClassicDeviceImpl");

		//callback 
		private EventHandler<ReceivedTelegramEventArgs> hw = null;

		/// <summary>
		/// This event is thrown when the device received a telegram
		/// </summary>
		public event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram
		{
			// Lock-free add: retries the compare-exchange until no other thread replaced the
			// delegate between the read and the swap, so concurrent subscribers are never lost.
			add
			{
				EventHandler<ReceivedTelegramEventArgs> ev;
				EventHandler<ReceivedTelegramEventArgs> t;
				ev = this.hw;
				do 
				{
					t = ev;
					ev = System.Threading.Interlocked.CompareExchange<EventHandler<ReceivedTelegramEventArgs>>(ref this.hw, t + value, t);
				} while (ev != t);
			}
			// Same retry loop as add; removing a handler that was never added leaves the delegate
			// unchanged.
			remove
			{
				EventHandler<ReceivedTelegramEventArgs> ev;
				EventHandler<ReceivedTelegramEventArgs> t;
				ev = this.hw;
				do 
				{
					t = ev;
					ev = System.Threading.Interlocked.CompareExchange<EventHandler<ReceivedTelegramEventArgs>>(ref this.hw, t - value, t);
				} while (ev != t);
			}
		}

		protected IOMCommOut _output = null;
		protected IOMCommIn _input = null;

		private bool _autoTransmit = true;

		private Commands.PowerOnInstruction _powerOnData = null;

		/// <summary>
		/// A transfer of the Instruction 0xE9 makes the driver in "autoinstruction mode",
		/// so the driver will always transfer an order for a proper instruction
		/// (0x02 or 0x33 resp.). This is OMs default.
		/// If false, the calling function is responsible for sending the correct instructions.
		/// Deactivate this only if you want to handle the power-on telegram and the
		/// instructions, printer-status telegrams on your own.
		/// </summary>
		internal bool AutoTransmit
		{
			get { return _autoTransmit; }
			set { _autoTransmit = value; }
		}

		/// <summary>
		/// Constructor that should be called by all the other constructors
		/// </summary>
		/// <param name="devType"></param>
		/// <param name="serialNumber"></param>
        /// <param name="output">The target to send the commands to device</param>
		/// <param name="input">The device event sink for incoming telegrams from remote classic device</param>
        /// <param name="powerOnTele"></param>
		internal ClassicDeviceImpl(GALVONIADeviceType devType, int serialNumber,IOMCommOut output,IOMCommIn input, ITelegramType0 powerOnTele)
            : base(devType, serialNumber)
		{
            _output = output;
            _input = input;

            // A null input means the device never sees incoming telegrams, so no power-on decoding
            // or auto transmit happens after construction.
            if (_input != null)
                _input.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(_input_ReceivedTelegram);

			// Decoding runs from the base constructor, so derived overrides of DecodePowerOnTele
			// execute before the derived constructor body.
			if (powerOnTele != null)
				DecodePowerOnTele(powerOnTele);
		}

        /// <summary>
        /// Instruction used by the parameterless Transmit(); subclasses override it to change the
        /// default.
        /// </summary>
        protected virtual Type0_Instruction GetDefaultInstruction()
        {
            return Type0_Instruction.ASCII_SCREEN_INSTR;
        }

		/// <summary>
		/// Null until a power-on telegram has been decoded by a subclass that sets PowerOnData.
		/// </summary>
		public IDeviceOptions Options
		{
			get
			{
				if (_powerOnData == null)
					return null;
				else
					return _powerOnData.DeviceOptions;
			}
		}

		internal Commands.PowerOnInstruction PowerOnData 
		{
			get { return _powerOnData; }
			set { _powerOnData = value; }
		}

        protected ITelegramType0 CreateTelegram(Type0_Instruction instr)
        {
            return ProtocolFactory.CreateTelegramType0(SerialNumber, instr);
        }

        protected ITelegramType0 CreateTelegram(byte instrAsValue)
        {
            return ProtocolFactory.CreateTelegramType0(SerialNumber, instrAsValue);
        }

        /// <summary>
        /// Transmits a response to the Classic device.
        /// Uses the commands given to this AbstractDevice and constructs a
        /// telegram of type 0 depending on the AbstractDevice-class it is called on.
        /// e.g. a call on a classic Leo device will lead to a Type0-telegram
        /// containing commands an the instruction <f2>.
        /// </summary>
        /// <returns><code>true</code> if transmitting succeeded</returns>
		public override bool Transmit()
		{
            // Read before the checks so a derived default is used even though the checks may
            // return early.
            var instr = GetDefaultInstruction();
            byte instrVal = (byte)instr;

			if (_output == null)
				throw new Exception("DeviceImpl._sendTarget has not to be null! Contact the Galvonia Support");

			// An empty or missing command list is not an error: nothing is sent and false is
			// returned.
			if (Commands == null)
			{
				_logger.Debug("DeviceImpl.Transmit: no commands --> Transmitt is ignored");
				return false;
			}
			if (Commands.CommandList == null)
			{
				_logger.Debug("DeviceImpl.Transmit: no commands --> Transmitt is ignored");
				return false;
			}
			if (Commands.CommandList.Count == 0)
			{
				_logger.Debug("DeviceImpl.Transmit: no data --> Transmitt is ignored");
				return false;
			}

			// Only the parameterless overload checks for commands; the byte and instruction
			// overloads send directly.
			return CreateAndSendTelegram(instrVal);
		}

        public bool Transmit(byte instrAsValue)
        {
            return CreateAndSendTelegram(instrAsValue);
        }

        private bool CreateAndSendTelegram(byte instrAsValue)
        {
            int temp;
            ITelegramType0 tele = CreateTelegram(instrAsValue);

            if (tele != null)
            {
                //Special case of type 0 telegram instruction F2 (DISPLAY_MACRO_WITH_VARIABLES)
                //In this case we need to add the macro size at position 2.
                //Because OMSC does not want to care about correctly calculated macro sizes
                //we automatically calculate the macro size before sending.
                //If you want to care about macro counting you have to ensure the first
                //byte of your command stream for a macro to be 0x01.
                //OMSC will optimize your stream in a way that the first byte will be counted
                //as an instruction of the macro (thus not added to the result value).
                if (tele.Instruction == Type0_Instruction.MACRO_DEFINE)
                {
                    // Index 0 is read without a count check, so an empty command list throws here
                    // for a macro definition.
                    if (this.Commands.CommandList[0].RawDataLength == 1)
                    {
                        // The leading one-byte marker is not counted. Example: 10 raw bytes
                        // including the marker give a size of 9, inserted as command 1.
                        temp = this.Commands.CommandList.RawDataLength - 1;
                        // Sizes 0..236 fit; 237 and more are rejected, matching the 236-byte limit
                        // in the message.
                        if (temp < 237)
                        {
                            //now insert a telegram at position 1
                            ICommand comm = ProtocolFactory.CreateCommand(new byte[] { (byte)temp });
                            this.Commands.CommandList.Insert(1, comm);
                        }
                        else
                        {
                            // Commands are cleared before throwing so the rejected macro cannot be
                            // sent by a later Transmit.
                            CancelResponse();
                            string msg = "You are only allowed to build macros with a length of 236 bytes maximum." +
                                " Your macro had a length of " + temp +
                                ". The macro definition has been completely ignored.";
                            _logger.Error(msg);
                            throw new ArgumentOutOfRangeException("Macro length", msg);
                        }
                    }
                }

                tele.Data = Commands.CommandList;
                Send(tele);
            }
            else
                throw new Exception("Not able to create a new Telegram for the device type "
                        + DeviceType + " with instr " + instrAsValue +
                            ". Call your Galvonia Support!");

            //don't cancel response here to prevent invalid result commands
            //e.g. when calling Transmit(<some data>) in a SystemInfo event handler
            Commands.CommandList = null;

            return true;
        }

        public virtual bool Transmit(Type0_Instruction instr)
        {
            return Transmit((byte)instr);
        }

		/// <summary>
		/// Sends a telegram to the physical device.
        /// Maybe overriden by derived devices
		/// </summary>
		/// <param name="type0Tele"></param>
        protected virtual void Send(ITelegramType0 type0Tele)
		{
			if (_output != null)
			{
				_output.Send(type0Tele);
			}
		}

		internal void ReProcessPowerOnTele(ITelegramType0 powerOnTele)
		{
			// Guards against feeding another device's power-on telegram into this instance's
			// state.
			if (!(this.SerialNumber == powerOnTele.SerialNumber))
				throw new Exception("The devices serial number does not match the one of the powerOnTele!");

			ReceivedTelegramEventArgs e = new ReceivedTelegramEventArgs(powerOnTele);
			// Goes through the same filter and handler path as a live telegram, including auto
			// transmit.
			this._input_ReceivedTelegram(this, e);
		}

        private void _input_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
		{
			// All devices sharing one input see every telegram; only those with this serial number
			// are handled.
			if (e.Telegram.SerialNumber == this.SerialNumber)
			{
                OnReceivedTelegram(e.Telegram);
			}
		}

		protected virtual void OnReceivedTelegram(ITelegram telegram)
		{
			if (telegram is ITelegramType0)
			{
				ITelegramType0 telex = (ITelegramType0)telegram;
				// Printer status telegrams go through DecodePowerOnTele too; the base version only
				// takes the version from the power-on instruction.
				if (telex.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR ||
					telex.Instruction == Type0_Instruction.RF_PRINTER_STATUS_INSTR)
					DecodePowerOnTele(telex);
			}

			// Subscribers run before the auto transmit, so a handler can set commands or call
			// CancelResponse to shape or suppress the reply.
			if (hw != null)
				hw(this, new ReceivedTelegramEventArgs(telegram));

			if (_autoTransmit)
				Transmit();
		}

		/// <summary>
		/// Version is major = byte 0, minor = byte 1, only for 5..10 data bytes; e.g. data 3,1,...
		/// gives version 3.1.
		/// </summary>
		protected virtual void DecodePowerOnTele(ITelegramType0 powerOnTele)
		{
            // if length is lower than 5, we assume that there is no version as data, the same
            // for length > 10, because it is pretty unlikely that the version is passed to us
            // and its length is greater than 10 bytes
			if (powerOnTele.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR && powerOnTele.TelegramData.Length >= 5 && powerOnTele.TelegramData.Length <= 10)
			{
				SetVersion(new Version((int)powerOnTele.TelegramData[0], (int)powerOnTele.TelegramData[1]));
			}
		}

        /// <summary>
        /// Clears the commands set for this instance and hence prevents transmitting commands to the device.
        /// Sets CommandsInterface.CommandList to ProtocolFactory.CreateCommandList()
        /// Could be called e.g. in an event handler to prevent an unwanted response
        /// to the device
        /// </summary>
        public void CancelResponse()
		{
			// Replaces the list with an empty one, so a following Transmit returns false rather
			// than sending stale commands.
			CommandsInterface.CommandList = ProtocolFactory.CreateCommandList();
		}

		/// <summary>
		/// Cleanup of resources (disconnect event handler).
		/// </summary>
		public virtual void Dispose()
		{
			// Removing a new delegate instance works because delegate equality compares target and
			// method.
			if (_input != null)
				_input.ReceivedTelegram -= new EventHandler<ReceivedTelegramEventArgs>(_input_ReceivedTelegram);

			CancelResponse();
		}

		#region Hidden functions
		internal void SendInternal(ITelegramType0 telegram)
		{
			Send(telegram);
		}
		#endregion
	}
}
