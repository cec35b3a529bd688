/*
 * Implements a button widget that keeps its icon and event type in change monitors and turns
 * changes into protocol byte commands for the device. Property setters feed the queued commands:
 * the event type is queued at once through AddSetCommand, while a changed icon is emitted later by
 * GetCommandsInternal. ParseCommand rebuilds the same properties from a command byte stream, and
 * always lets the base widget try each command first. DecodeReceivedCommandBlock turns blocks the
 * device sends for this widget's ID into Click and Gesture events.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Serialization;

using GALVONIA.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
	[WidgetTypeAttribute(WidgetType.BUTTON)]
	internal class Button : TextWidgetBase
	{
		public event EventHandler Click;
		public event EventHandler<ButtonGestureEventArgs> Gesture;

		/// <summary>
		/// The icon monitor reports edits through OnModifiedObject and starts as null. Its
		/// IsChanged flag is read and reset in GetCommandsInternal.
		/// </summary>
		private ObjectChangeMonitor<Resources.Image> _icon;
		private ObjectChangeMonitor<ButtonEventType> _eventType;

	  #region "Constructors"
		public Button(IWidgetContainer parent)
			: base(parent)
		{
			this._icon = new ObjectChangeMonitor<GALVONIA.ZalmetroDRV.Hermes.Resources.Image>(new ObjectChangeMonitor<GALVONIA.ZalmetroDRV.Hermes.Resources.Image>.ModifiedDelegate(OnModifiedObject), null);
			// This monitor has no modification callback and starts as CLICK. The EventType setter
			// queues its own command instead.
			this._eventType = new ObjectChangeMonitor<ButtonEventType>(ButtonEventType.CLICK);
		}

		internal Button(IWidgetContainer parent, int id, string name)
			: base(parent, id, name)
		{
			this._icon = new ObjectChangeMonitor<GALVONIA.ZalmetroDRV.Hermes.Resources.Image>(new ObjectChangeMonitor<GALVONIA.ZalmetroDRV.Hermes.Resources.Image>.ModifiedDelegate(OnModifiedObject), null);
			this._eventType = new ObjectChangeMonitor<ButtonEventType>(ButtonEventType.CLICK);
		}
		#endregion // constructor

	  #region "Properties"
		/// <summary>
		/// Set or return the icon of the button
		/// </summary>
		public GALVONIA.ZalmetroDRV.Hermes.Resources.Image Icon
		{
			get { return this._icon.Value; }
			set { this._icon.Value = value; }
		}

		public ButtonEventType EventType
		{
			get { return this._eventType.Value; }
			set 
			{ 
				this._eventType.Value = value;
				// A SET_EVENT_TYPE command is queued on every assignment, even when the value is
				// unchanged. For example, POSTBACK gives [SET_EVENT_TYPE, (byte)POSTBACK].
				AddSetCommand(CreateSetEventTypeCommand(value));
			}
		}

		#endregion // properties

		internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
		{
			// Blocks for other widget IDs return false, so the caller can offer them elsewhere. A
			// matching ID returns true even when the first byte is not a known event.
			if (this.ID != data.ID) return false;

			DataPackageView packet = data.CommandData;
			switch (packet[0])
			{
				case (byte)HermesToHandheldCommand.CMD_WIDGET_CLICKED :
					if (Click != null) Click(this, new EventArgs());
					break;
				case (byte)HermesToHandheldCommand.CMD_WIDGET_GESTURE :
					// The gesture kind is the second byte of the packet, cast straight to
					// GestureType.
					if (Gesture != null) Gesture(this, new ButtonGestureEventArgs((GestureType)packet[1]));
					break;
			}
			return true;
		}

        #region "JS ansicht / Kompatibilität"
		/// <summary>
		/// Serializes to the fixed one-byte payload { 1 }. Sensitive always reads false and ignores
		/// writes.
		/// </summary>
		internal class ButtonClickedCommand : ICommand, ISerialization
		{
			private const byte _clickedCmd = 1;
			private byte[] _rawData = new byte[] { _clickedCmd };

#region ICommand Members

			public bool Sensitive
			{
				get
				{
					return false;
				}
				set
				{
					
				}
			}

#endregion

#region ISerialization Members

			public byte[] RawData
			{
				get
				{
					return _rawData;
				}
				set
				{
					throw new Exception("The method or operation is not implemented.");
				}
			}

			public int RawDataLength
			{
				get 
				{ 
					return _rawData.Length; 
				}
			}

			public bool InitFromXmlNode(XmlElement node)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public XmlElement ToXmlNode(bool bEncodeBinToBase64)
			{
				throw new Exception("The method or operation is not implemented.");
			}

#endregion
		}
        #endregion "JS ansicht / Kompatibilität"

        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Resources.IResources res)
		{
			// The base widget parses first. Button reads its own opcode at startPos only when the
			// base declines.
			bool bParsed = base.ParseCommand(data, startPos, out endPos, res);
			if (!bParsed)
			{
				try
				{
					// endPos is reset here because the base call has already assigned it. The
					// switch then consumes the opcode byte.
					endPos = startPos;
					switch ((HermesFrontendCommand)data[endPos++])
					{
						case HermesFrontendCommand.SET_ICON :
							// The icon ID is the unsigned 16-bit value after the opcode, and
							// GetUShort advances endPos past it.
							Icon = new GALVONIA.ZalmetroDRV.Hermes.Resources.Image(CommandBlock.GetUShort(data, ref endPos));
							bParsed = true;
							break;
						case HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK  :
							EventActions ev= new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
							bParsed = ev.Parse(data, endPos, new EventItem(),out endPos);
							// Reading any clicked-event block switches the button to POSTBACK,
							// which also queues a SET_EVENT_TYPE command.
							EventType = ButtonEventType.POSTBACK;
							bParsed = true;
							break;
						case HermesFrontendCommand.CLEAR_ICON :
							Icon = null;
							bParsed = true;
							break;
						case HermesFrontendCommand.RESET_CLICKED_EVENT:
							EventType = ButtonEventType.CLICK;
							bParsed = true;
							break;
						case HermesFrontendCommand.SET_EVENT_TYPE:
							EventType = (ButtonEventType)data[endPos++];
							bParsed = true;
							break;
						default:
							// For an unknown opcode, endPos steps back to startPos and false is
							// returned, so the caller can hand the same bytes to another parser.
							endPos--;
							break;
					}
				}
				catch(Exception e)
				{
					// Any failure, such as an index past the end of truncated data, is wrapped in
					// a ParseWidgetException that names this widget.
					throw new ParseWidgetException(this, "The command cannot be parsed --> Button", e);
				}
			}

			return bParsed;
		}

		internal override ICommandList GetCommandsInternal(bool clear)
		{
			// Base commands come first, then the event list, then the icon command.
			ICommandList il = base.GetCommandsInternal(clear);
			
			#region "Event"
			ICommandList ilCl = ProtocolFactory.CreateCommandList();
			if (ilCl != null) il.Add(ilCl);
			#endregion // events

			// An icon is emitted only when its monitor reports a change.
			if (_icon.IsChanged)
			{
				if (_icon.Value != null)
				{
					il.Add( ProtocolFactory.CreateCommand( CreateSetIconCommand((ushort)_icon.Value.ID) ) );
				}
				else
				{
					// A removed icon yields CLEAR_ICON only when clear is true; otherwise nothing
					// is emitted for it.
					if (clear)
					{
						il.Add( ProtocolFactory.CreateCommand( CreateClearIconCommand() ) );
					}
				}

				// Changes are accepted only when clear is true, so a call with clear false leaves
				// the same icon change pending for the next call.
				if (clear)
					_icon.AcceptChanges();
			}

			return il;
		}

		private void RemoveDoPostback()
		{
			// _setCommands is keyed by the opcode byte, so at most one DO_POSTBACK entry exists to
			// remove.
			if (_setCommands.ContainsKey((byte)HermesFrontendCommand.DO_POSTBACK))
				_setCommands.Remove((byte)HermesFrontendCommand.DO_POSTBACK);
		}

		private void DoPostback()
		{
			AddSetCommand(CreateSetDoPostbackCommand());
		}

		internal static IList<byte> CreateSetDoPostbackCommand()
		{
			return new List<byte>(){ (byte)HermesFrontendCommand.DO_POSTBACK };
		}

		internal static IList<byte> CreateSetIconCommand(ushort idIcon)
		{
			List<byte> cmd = new List<byte>();
			cmd.Add((byte)HermesFrontendCommand.SET_ICON);
			// Layout is the SET_ICON opcode followed by the 16-bit icon ID as written by
			// CommandBlock.AddShort.
			CommandBlock.AddShort(idIcon, cmd);
			return cmd;
		}

		private IList<byte> CreateClearIconCommand()
		{
			return new byte[] { (byte)HermesFrontendCommand.CLEAR_ICON };
		}

		internal static IList<byte> CreateSetEventTypeCommand(ButtonEventType eventType)
		{
			return new List<byte>() { (byte)HermesFrontendCommand.SET_EVENT_TYPE, (byte)eventType};
		}

		[Obsolete("Use EventType")]
		public bool IsPostback
		{
			// Reads true for any of the three postback kinds. Writing true stores POSTBACK and
			// writing false stores CLICK, so CLICK_POSTBACK or GESTURES_POSTBACK does not survive
			// a round trip through this property.
			get { return (EventType == ButtonEventType.POSTBACK) || (EventType == ButtonEventType.CLICK_POSTBACK) || (EventType == ButtonEventType.GESTURES_POSTBACK); }
			set 
			{ 
				if (value)
				{
					EventType = ButtonEventType.POSTBACK;
				}
				else 
				{
					EventType = ButtonEventType.CLICK;
				} 
			}
		}

		internal override Size InitialSize
		{
			get
			{
				// New buttons default to 70 by 30.
				return new Size(70, 30);
			}
		}


	}

	/// <summary>
	/// Carries the gesture kind decoded from the second byte of a CMD_WIDGET_GESTURE packet.
	/// </summary>
	internal class ButtonGestureEventArgs : EventArgs
	{
		private GestureType _gestureType;

		public ButtonGestureEventArgs(GestureType gestureType)
		{
			this._gestureType = gestureType;
		}

		public GestureType GestureType
		{
			get { return this._gestureType; }
		}
	}
}
