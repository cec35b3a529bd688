/*
 * Implements a checkbox widget whose state and tri-state mode live in change monitors. Setters
 * enforce that INDETERMINATE is allowed only outside NORMAL mode, and queue a CHECK or
 * CHECKBOX_SET_TRISTATE_MODE command when a value actually changes. ParseCommand replays the same
 * commands through those setters. State reports from the device update the stored state directly,
 * without queuing a command.
 */
using System;
using System.Collections.Generic;
using GALVONIA.Utils;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
	[WidgetTypeAttribute(WidgetType.CHECKBOX)]
	internal class CheckBox : Widget
	{
		internal const int DefaultWidth = 20;
		internal const int DefaultHeight = 20;

		ObjectChangeMonitor<CheckBoxState> _checked;
		ObjectChangeMonitor<CheckBoxMode> _mode;

		public CheckBox(IWidgetContainer parent)
			: base(parent)
		{
			_checked = new ObjectChangeMonitor<CheckBoxState>(new ObjectChangeMonitor<CheckBoxState>.ModifiedDelegate(OnModifiedObject), CheckBoxState.UNCHECKED);
			_mode = new ObjectChangeMonitor<CheckBoxMode>(new ObjectChangeMonitor<CheckBoxMode>.ModifiedDelegate(OnModifiedObject), CheckBoxMode.NORMAL);
		}
		internal CheckBox(IWidgetContainer parent, int id, string name)
			: base(parent, id, name)
		{
			_checked = new ObjectChangeMonitor<CheckBoxState>(new ObjectChangeMonitor<CheckBoxState>.ModifiedDelegate(OnModifiedObject), CheckBoxState.UNCHECKED);
			_mode = new ObjectChangeMonitor<CheckBoxMode>(new ObjectChangeMonitor<CheckBoxMode>.ModifiedDelegate(OnModifiedObject), CheckBoxMode.NORMAL);
		}

		internal override System.Drawing.Size InitialSize
		{
			get
			{
				return new System.Drawing.Size(CheckBox.DefaultWidth, CheckBox.DefaultHeight);
			}
		}

		public CheckBoxState Checked
		{
			get { return _checked.Value; }
			set 
			{
				// This check runs before the equality test, so assigning INDETERMINATE in NORMAL
				// mode throws even when nothing would change.
				if ((value == CheckBoxState.INDETERMINATE) && (this.Mode == CheckBoxMode.NORMAL))
					throw new ArgumentOutOfRangeException("CheckBox with Mode <Normal> cannot have State <Indeterminate>!");

				// Assigning the current value queues nothing.
				if (value != _checked.Value)
				{
					_checked.Value = value;
					SetChecked(value); 
				}
			}
		}

		public CheckBoxMode Mode
		{
			get { return _mode.Value; }
			set 
			{
				if (value != _mode.Value)
				{
					_mode.Value = value;
					SetMode(value); 
					
					// Leaving tri-state mode while indeterminate resets the state to UNCHECKED.
					// The result is a mode command followed by a CHECK command.
					if ((value == CheckBoxMode.NORMAL) && (this.Checked == CheckBoxState.INDETERMINATE)) 
						this.Checked = CheckBoxState.UNCHECKED;
				}
			}
		}

		private void SetChecked(CheckBoxState check)
		{
			this.AddSetCommand(CreateSetCheckedCommand(check));
		}

		private void SetMode(CheckBoxMode mode)
		{
			this.AddSetCommand(CreateSetModeCommand(mode));
		}

		private IList<byte> CreateSetModeCommand(CheckBoxMode mode)
		{
			return new List<byte>() { (byte)HermesFrontendCommand.CHECKBOX_SET_TRISTATE_MODE, (byte)mode };
		}

		private IList<byte> CreateSetCheckedCommand(CheckBoxState check)
		{
			return new List<byte>() { (byte)HermesFrontendCommand.CHECK, (byte)check };
		}

		internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
		{
			if (this.ID != data.ID) return false;

			DataPackageView packet = data.CommandData;
			switch (packet[0])
			{
				case (byte)HermesToHandheldCommand.CMD_WIDGET_CHECKBOX_STATE_CHANGE :
					// Device-reported state bypasses the Checked setter, so no CHECK command is
					// queued and the mode rule is not checked. AcceptChanges keeps the value from
					// being reported back as a local change.
					_checked.Value = (CheckBoxState)packet[1];
					_checked.AcceptChanges();
					break;
				default :
					break;
			}
			return true;
		}

		#region ISerialization Member

		internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Resources.IResources res)
		{
			bool bParsed = base.ParseCommand(data, startPos, out endPos, res);
			if (!bParsed)
			{
				try
				{
					endPos = startPos;
					switch ((HermesFrontendCommand)data[endPos++])
					{
						case HermesFrontendCommand.CHECKBOX_SET_TRISTATE_MODE:
							// Parsing goes through the public setters, so values are validated and
							// re-queued. The mode must appear before an INDETERMINATE state;
							// otherwise the setter throws, and the error is wrapped below.
							this.Mode = (CheckBoxMode)data[endPos++];
							bParsed = true;
							break;
						case HermesFrontendCommand.CHECK:
							this.Checked = (CheckBoxState)data[endPos++];
							bParsed = true;
							break;
						default:
							endPos--;
							break;
					}
				}
				catch (Exception e)
				{
					throw new ParseWidgetException(this, "The command cannot be parsed --> HCheckBox", e);
				}
			}

			return bParsed;
		}

		#endregion
	}
}
