/*
 * Runs a state machine for one classic device. OMDeviceAppContextImpl listens for the device's
 * telegrams, gives the device to each state before entering it, and passes each telegram to the
 * current state, which raises ReceivedTelegramType0 for its subclasses when the telegram is type
 * 0. A power-on telegram, a host-login telegram for router types, or any telegram arriving while
 * no state is current causes a restart. In a restart the builder delegate creates a new initial
 * state, the context switches to it, and the telegram that caused the restart is handed to that
 * state. The abstract per-family states narrow Device and Commands to the matching device
 * interfaces.
 */
using System;
using System.Xml.XPath;

using GALVONIA.State.GenericStateMachine;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;

using NLog;
using System.Collections;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine
{

    internal abstract class OMStateImpl : GenericState, IOMState
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.OMStateImpl");

        /// <summary>
        /// Raised only for telegrams that implement ITelegramType0; subclasses subscribe to react
        /// to them.
        /// </summary>
        protected event ReceivedTelegramType0EventHandler ReceivedTelegramType0;

        public OMStateImpl()
        {
            _logger.Debug("OMStateImpl.OMStateImpl");
        }

        /// <summary>
        /// Reads the shared state table from the context's Tag, which must be an
        /// IDeviceDataRepository with a non-null States, or an exception is thrown. Context is set
        /// only between Enter and Leave, so this works only while the state is entered.
        /// </summary>
        protected IDictionary<string, IOMState> States
        {
            get
            {
                IDeviceDataRepository repository = Context.Tag as IDeviceDataRepository;
                if (repository == null)
                    throw new Exception("The states context data is not of type IDeviceDataRepository.");

                if (repository.States == null)
                    throw new Exception("The states collection of the context does not have the correct type (IDictionary<string, IOMState>).");

                return repository.States;
            }
        }

        /// <summary>
        /// Shared key/value data, found through the context's Tag under the same rules as States.
        /// </summary>
        protected IDictionary<string, object> Data
        {
            get
            {
                IDeviceDataRepository repository = Context.Tag as IDeviceDataRepository;
                if (repository == null)
                    throw new Exception("The context data is not of type IDeviceDataRepository.");

                if (repository.Data == null)
                    throw new Exception("The data collection of the context does not have the correct type (IDictionary<string, object>).");

                return repository.Data;
            }
        }

        /// <summary>
        /// The context assigns this before entering the state, so Load handlers can already rely on
        /// it.
        /// </summary>
        public IClassicDevice Device
        {
            get
            {
                _logger.Debug("OMStateImpl.Device get");
                return _targetDevice;
            }
            set
            {
                _logger.Debug("OMStateImpl.Device set");
                _targetDevice = value;
            }
        }

        internal ICommands Commands
        {
            get
            {
                _logger.Debug("OMStateImpl.Commands get");
                // The command set comes from the current device, so Device must be set before this
                // is read.
                return _targetDevice.Commands;
            }
        }

        public void ProcessReceivedTelegram(ITelegram tele)
        {
            _logger.Debug("OMStateImpl.ProcessReceivedTelegram");
            // Telegrams that are not type 0 are ignored here, and so are type-0 telegrams when
            // nothing is subscribed.
            ITelegramType0 telegram = tele as ITelegramType0;
            if (telegram != null)
            {
                if (ReceivedTelegramType0 != null)
                {
                    ReceivedTelegramType0EventArgs args = new ReceivedTelegramType0EventArgs(telegram);
                    ReceivedTelegramType0(this, args);
                }
            }
        }

        private IClassicDevice _targetDevice;
    }

    internal class DeviceNotSupportedState : OMStateImpl
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine");

        public DeviceNotSupportedState()
        {
            // Subscribes to its own Load event, so the work runs each time the context enters this
            // state.
            Load += new EventHandler(DeviceNotSupportedState_Load);
        }

        private void DeviceNotSupportedState_Load(object sender, EventArgs e)
        {
            _logger.Warn("DeviceNotSupportedState.DeviceNotSupportedState_Load - Not supported device detected: " + Device.ToString());

            // The screen is cleared before printing, so the message is the only thing shown.
            ILeoCommands cmds = Commands as ILeoCommands;

            cmds.ClearScreen();
            string text = "Your device is not supported.";
            cmds.PrintText(text);
        }
    }

    internal abstract class DonState : OMStateImpl
    {
        public DonState()
        {
        }
 
        /// <summary>
        /// Hides the base Device with the narrower type; the as-cast yields null instead of
        /// throwing when the device is not an IDon.
        /// </summary>
        protected IDon Device
        {
            get
            {
                IDon device = base.Device as IDon;
                return device;
            }
        }

        /// <summary>
        /// Hides the base Commands; it yields null when the device's command set is not
        /// IDonCommands.
        /// </summary>
        protected IDonCommands Commands
        {
            get
            {
                IDonCommands cmds = base.Commands as IDonCommands;
                return cmds;
            }
        }
    }

    internal abstract class Leo2State : OMStateImpl
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.LEO2OMStateImpl");

        public Leo2State()
        {
            _logger.Debug("LEO2OMStateImpl.LEO2OMStateImpl");
        }
 
        /// <summary>
        /// The setter hands the value to the base, so the field shared with the context is updated.
        /// </summary>
        protected ILeo2 Device
        {
            get
            {
                _logger.Debug("LEO2OMStateImpl.Device get");
                ILeo2 device = base.Device as ILeo2;
                return device;
            }
            set
            {
                _logger.Debug("LEO2OMStateImpl.Device set");
                base.Device = value;
            }
        }

        protected ILeo2Commands Commands
        {
            get
            {
                _logger.Debug("LEO2OMStateImpl.Commands get");
                ILeo2Commands cmds = base.Commands as ILeo2Commands;
                return cmds;
            }
        }

    }

    internal abstract class LeoState : OMStateImpl
    {
        public LeoState()
        {
        }
 
        /// <summary>
        /// As in the other family states, null is returned when the device is not an ILeo.
        /// </summary>
        protected ILeo Device
        {
            get
            {
                ILeo device = base.Device as ILeo;
                return device;
            }
        }

        protected ILeoCommands Commands
        {
            get
            {
                ILeoCommands cmds = base.Commands as ILeoCommands;
                return cmds;
            }
        }
    }

    internal abstract class MaxState : OMStateImpl
    {
       public MaxState()
        {
        }
 
        /// <summary>
        /// Null is returned when the device is not an IMax.
        /// </summary>
        protected IMax Device
        {
            get
            {
                IMax device = base.Device as IMax;
                return device;
            }
        }

        protected IMaxCommands Commands
        {
            get
            {
                IMaxCommands cmds = base.Commands as IMaxCommands;
                return cmds;
            }
        }
    }


    /// <summary>
    /// Manages the state execution.
    /// </summary>
    internal class OMDeviceAppContextImpl : GenericStateContext, IDisposable
    {
        /// <summary>
        /// Subscribes to the device's telegrams at once; Dispose removes that subscription.
        /// </summary>
        public OMDeviceAppContextImpl(BuildInitialStateDelegate initialStateBuilder, IClassicDevice device)
        {
            InitialStateBuilder = initialStateBuilder;
            _targetDevice = device;

            _targetDevice.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(_targetDevice_ReceivedTelegram);
        }

        public BuildInitialStateDelegate InitialStateBuilder
        {
            get
            {
                return _initialStateBuilder;
            }
            set
            {
                _initialStateBuilder = value;
            }
        }


        void _targetDevice_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
        {
            ProcessReceivedTelegram(e.Telegram);
        }

      
        /// <summary>
        /// Becomes true at the start of a restart transition and is cleared by OnStateLeft, so it
        /// reads true during the old state's Leave and false again by the time the new state's Load
        /// runs.
        /// </summary>
        public bool IsRestartInProgress
        {
            get
            {
                return _restartInProgress;
            }
        }

        protected void Restart(ITelegram powerOnTele)
        {
            // The builder receives the device and this context; if it returns null, no transition
            // happens and the telegram is dropped.
            IState initialState =
                InitialStateBuilder(
                     _targetDevice,
                     this);

            if (initialState != null)
            {
                _restartInProgress = true;
                ExecuteTransition(initialState);

                IOMState state = _curState as IOMState;
                if (state == null)
                    throw new Exception("Internal ERROR: Only state from type IOMState are allowed.");

                // The telegram that caused the restart is handed to the new initial state so it
                // can act on it.
                state.ProcessReceivedTelegram(powerOnTele);
            }
        }

        /// <summary>
        /// Runs after the old state has left and before the new one is entered. CancelResponse is
        /// called on the device only during restart transitions; ordinary transitions do not call
        /// it.
        /// </summary>
        protected override void OnStateLeft(IState oldState, IState nextState)
        {
            if (_restartInProgress)
            {
                _targetDevice.CancelResponse();
                _restartInProgress = false;
            }
        }

        /// <summary>
        /// Unlike the base method, which throws on null, a null state is ignored here. The device
        /// is assigned before base.ExecuteTransition so that the new state's Load handlers can use
        /// Device and Commands.
        /// </summary>
        public override void ExecuteTransition(IState newState)
        {
            if (newState != null)
            {
                IOMState omState = newState as IOMState;
                if (omState != null)
                {
                    omState.Device = _targetDevice;

                    base.ExecuteTransition(newState);
                }
                else
                {
                    throw new ArgumentException("newState must be of type IOMState!");
                }
            }
        }

        void ProcessReceivedTelegram(ITelegram tele)
        {
            if (_curState != null)
            {
                IOMState state = _curState as IOMState;

                if (state == null)
                    throw new Exception("Internal ERROR: Only state from type IOMState are allowed.");

                // A type-0 telegram is checked against the device type: end devices restart on
                // power-on, routers restart on host login. The return keeps the telegram away from
                // the old state, because Restart gives it to the new one; other instructions and
                // device types fall through to the current state.
                if (tele is ITelegramType0)
                {
                    switch (_targetDevice.DeviceType)
                    {
                        case GALVONIADeviceType.LEO:
                        case GALVONIADeviceType.LEO_2:
                        case GALVONIADeviceType.MAX:
                        case GALVONIADeviceType.DON:
                        case GALVONIADeviceType.HERMES:
                        case GALVONIADeviceType.SOL:
                        case GALVONIADeviceType.OMT:

                            if (((ITelegramType0)tele).Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
                            {
                                Restart(tele);
                                return;
                            }

                            break;
                        case GALVONIADeviceType.ROUTER:
                        case GALVONIADeviceType.ROUTER_LIGHT:
                        case GALVONIADeviceType.ROUTER_OMT:

                            if (((ITelegramType0)tele).Instruction == Type0_Instruction.HOST_LOGIN_INSTR)
                            {
                                Restart(tele);
                                return;
                            }
                            break;
                    }
                }
                if (_curState == null)
                {
                    Restart(tele);
                }
                else
                    state.ProcessReceivedTelegram(tele);
            }
            else
            {
                // With no current state, any telegram starts the machine through Restart.
                Restart(tele);
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            // Removing a new delegate instance still detaches the handler added in the
            // constructor, because delegate removal matches on target and method.
            _targetDevice.ReceivedTelegram -= new EventHandler<ReceivedTelegramEventArgs>(_targetDevice_ReceivedTelegram);
            _targetDevice = null;
        }

        #endregion

        private BuildInitialStateDelegate _initialStateBuilder = null;
        private IClassicDevice _targetDevice;
        private bool _restartInProgress = false;
    }

    internal abstract class OmtState : OMStateImpl
    {
        public OmtState()
        {
        }
 
        /// <summary>
        /// Null is returned when the device is not an IOmt, and Commands below does the same for
        /// IOmtCommands.
        /// </summary>
        protected IOmt Device
        {
            get
            {
                IOmt device = base.Device as IOmt;
                return device;
            }
        }

        protected IOmtCommands Commands
        {
            get
            {
                IOmtCommands cmds = base.Commands as IOmtCommands;
                return cmds;
            }
        }
    }
}
