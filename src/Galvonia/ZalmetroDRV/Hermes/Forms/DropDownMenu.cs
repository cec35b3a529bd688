/*
 * Implements a drop-down menu widget that holds an ordered MenuItemCollection and turns menu edits
 * into protocol commands. Items come from a two-cell recordset via Load, which queues a
 * LOAD_MENU_FROM_RECORDSET set command, or from per-item commands queued as add commands.
 * ParseCommand rebuilds items from a command byte stream. DecodeReceivedCommandBlock fires the
 * click event of the item whose index the device reports. MenuItemCollection gives each item its
 * position as its index, and its Clear also drops queued item commands from the parent widget.
 */
using System;
using System.Collections.Generic;
using GALVONIA.Utils;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Data;
using GALVONIA.ZalmetroDRV.Hermes.Forms;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
	[WidgetTypeAttribute(WidgetType.DROP_DOWN_MENU)]
	internal class DropDownMenu : Widget
	{
		internal const int DefaultWidth = 20;
		internal const int DefaultHeight = 20;

		private ObjectChangeMonitor<MenuItemCollection> menuItems;
		/// <summary>
		/// -1 means no recordset. Assigning any negative value removes the queued load command.
		/// </summary>
		private int _recordSetToLoadFrom = -1;
		EventActions _selectedActions = null;

		public DropDownMenu(IWidgetContainer parent)
			: base(parent)
		{
			// Selection actions use the clicked-event opcode pair and are exposed through
			// OnSelectedActions.
			_selectedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
			menuItems = new ObjectChangeMonitor<MenuItemCollection>(
				new ObjectChangeMonitor<MenuItemCollection>.ModifiedDelegate(OnModifiedObject),
				new MenuItemCollection(this)
				);
		}
		internal DropDownMenu(IWidgetContainer parent, int id, string name)
			: base(parent, id, name)
		{
			_selectedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
			menuItems = new ObjectChangeMonitor<MenuItemCollection>(
				new ObjectChangeMonitor<MenuItemCollection>.ModifiedDelegate(OnModifiedObject),
				new MenuItemCollection(this)
				);
		}

		internal override System.Drawing.Size InitialSize
		{
			get
			{
				return new System.Drawing.Size(DropDownMenu.DefaultWidth, DropDownMenu.DefaultHeight);
			}
		}

		public MenuItemCollection MenuItems
		{
			get { return menuItems.Value; }
		}

		internal int RecordSetToLoadFrom
		{
			get { return _recordSetToLoadFrom; }
			set
			{
				_recordSetToLoadFrom = value;
				// For example, 5 queues [LOAD_MENU_FROM_RECORDSET, 16-bit 5], and -1 removes any
				// queued load command.
				if (_recordSetToLoadFrom < 0)
					ClearRecordSetCommand();
				else
					AddSetCommand(CreateLoadFromRecordSetCommand(_recordSetToLoadFrom));
			}
		}

		public void Load(RecordSet rs)
		{
			// The recordset needs exactly two cells: an Image, then a Rawtext or TextOrId.
			// Otherwise the method throws before anything changes.
			if ((rs.Definition.Cells.Count != 2) || (rs.Definition.Cells[0].Type != CellType.Image) || 
				((rs.Definition.Cells[1].Type != CellType.Rawtext) && (rs.Definition.Cells[1].Type != CellType.TextOrId)))
				throw new InvalidOperationException("Recordset for DropDownMenu must have 1st cell <Image>, and 2nd cell <Rawtext> or <TextOrId>!");

			// The load command is queued first. Clear(false) then drops local items and queued
			// item commands without queuing CLEAR_MENU, and each record is appended in order with
			// its tag copied.
			this.RecordSetToLoadFrom = rs.Id;

			MenuItems.Clear(false);
			foreach(Record r in rs)
				MenuItems.Add(r).Tag = r.Tag;
		}

		internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
		{
			if (this.ID != data.ID) return false;

			DataPackageView packet = data.CommandData;
			switch (packet[0])
			{
				case (byte)HermesToHandheldCommand.CMD_WIDGET_MENU_CLICKED :
					// The second byte is the item index. An index past the end throws from the
					// underlying List indexer.
					MenuItem mi = MenuItems[packet[1]];
					mi.FireClickEvent();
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
					MenuItem item;
					endPos = startPos;
					switch ((HermesFrontendCommand)data[endPos++])
					{
						case HermesFrontendCommand.CLEAR_MENU:
							bParsed = true;
							break;
						case HermesFrontendCommand.SET_FOCUS: // Add menu item
							// GetText reads the encoded caption starting at endPos and returns the
							// position after it.
							string itemText = CommandBlock.GetText(data, endPos, out endPos);
							MenuItems.Add(itemText);
							bParsed = true;
							break;
						case HermesFrontendCommand.SET_ICON:
							// Item indexes in these commands are a single byte, so only items 0 to
							// 255 can be addressed.
							byte itemIndex = data[endPos++];
							item = MenuItems[itemIndex];
							item.Icon = new GALVONIA.ZalmetroDRV.Hermes.Resources.Image(CommandBlock.GetUShort(data, ref endPos));
							bParsed = true;
							break;
						case HermesFrontendCommand.CLEAR_ICON:
							itemIndex = data[endPos++];
							item = MenuItems[itemIndex];
							item.Icon = null;
							bParsed = true;
							break;
						case HermesFrontendCommand.SET_VALUE: // enabled
							itemIndex = data[endPos++];
							item = MenuItems[itemIndex];
							byte enabled = data[endPos++];
							// Any nonzero byte means enabled.
							item.Enabled = (enabled != 0);
							bParsed = true;
							break;
						case HermesFrontendCommand.LOAD_MENU_FROM_RECORDSET : 
							// Assigning the property also queues a new load command for this ID.
							RecordSetToLoadFrom = CommandBlock.GetUShort(data, ref endPos);
							bParsed = true;
							break;
						default:
							// Unknown opcodes restore endPos to startPos and return false.
							endPos--;
							break;
					}
				}
				catch(Exception e)
				{
					throw new ParseWidgetException(this, "The command cannot be parsed --> DropDownMenu", e);
				}
			}

			return bParsed;
		}
		#endregion

		/// <summary>
		/// Lists the opcodes that ClearMenuItemCommands removes. SET_TEXT and SET_TEXT_BY_ID are
		/// not among them.
		/// </summary>
		internal bool IsMenuItemCommand(HermesFrontendCommand cmdId)
		{
			switch (cmdId)
			{
				case HermesFrontendCommand.CLEAR_MENU:
					return true;
				case HermesFrontendCommand.SET_FOCUS : // Add menu item
					return true;
				case HermesFrontendCommand.SET_ICON:
					return true;
				case HermesFrontendCommand.CLEAR_ICON:
					return true;
				case HermesFrontendCommand.SET_VALUE: // enabled
					return true;
				case HermesFrontendCommand.LOAD_MENU_FROM_RECORDSET :
					return true;
			}
			return false;
		}
		
		internal void ClearMenuItemCommands()
		{
			// Walking backwards keeps RemoveAt from shifting entries that have not been checked
			// yet. Each command's opcode is its first raw byte.
			for (int i=_addCommands.Count-1; i>-1; i--)
			{
				HermesFrontendCommand cmdId = (HermesFrontendCommand)_addCommands[i].RawData[0];
				if (IsMenuItemCommand(cmdId))
					_addCommands.RemoveAt(i);
			}
		}

		internal void ClearRecordSetCommand()
		{
			try
			{
				// Any exception from Remove is swallowed.
				_setCommands.Remove((byte)HermesFrontendCommand.LOAD_MENU_FROM_RECORDSET);
			}
			catch
			{}
		}

		internal void AddMenuItem(string itemText)
		{
			this.AddAddCommand(DropDownMenu.CreateAddMenuItemCommand(itemText));
		}

		internal void EnableMenuItem(byte itemIndex, bool enabled)
		{
			this.AddAddCommand(DropDownMenu.CreateEnableMenuItemCommand(itemIndex, (byte)(enabled ? 1 : 0)));
		}

		internal void SetIcon(byte itemIndex, ushort iconId)
		{
			this.AddAddCommand(DropDownMenu.CreateSetIconCommand(itemIndex, iconId));
		}

		internal void ClearIcon(byte itemIndex)
		{
			this.AddAddCommand(DropDownMenu.CreateClearIconCommand(itemIndex));
		}

		internal void SetText(byte itemIndex, string text)
		{
			this.AddAddCommand(DropDownMenu.CreateSetTextCommand(itemIndex, text));
		}

		internal void SetTextById(byte itemIndex, ushort textId)
		{
			this.AddAddCommand(DropDownMenu.CreateSetTextByIdCommand(itemIndex, textId));
		}

		internal static IList<byte> CreateAddMenuItemCommand(string itemText)
		{
			List<byte> cmd = new List<byte>();
			// Adding an item uses the SET_FOCUS opcode followed by the encoded caption.
			cmd.Add((byte)HermesFrontendCommand.SET_FOCUS);
			CommandBlock.AddText(cmd, itemText);
			return cmd;
		}

		internal static IList<byte> CreateEnableMenuItemCommand(byte itemIndex, byte enabled)
		{
			// For example, index 2 enabled gives [SET_VALUE, 2, 1].
			return new List<byte>()
			{
				(byte)HermesFrontendCommand.SET_VALUE,
				itemIndex,
				enabled
			};
		}

		internal static IList<byte> CreateSetIconCommand(byte itemIndex, ushort iconId)
		{
			List<byte> cmd = new List<byte>();
			cmd.Add((byte)HermesFrontendCommand.SET_ICON);
			cmd.Add(itemIndex);
			CommandBlock.AddShort(iconId, cmd);
			return cmd;
		}

		internal static IList<byte> CreateClearIconCommand(byte itemIndex)
		{
			return new List<byte>() { (byte)HermesFrontendCommand.CLEAR_ICON, itemIndex };
		}

		internal static IList<byte> CreateSetTextCommand(byte itemIndex, string text)
		{
			List<byte> cmd = new List<byte>();
			cmd.Add((byte)HermesFrontendCommand.SET_TEXT);
			cmd.Add(itemIndex);
			CommandBlock.AddText(cmd, text);
			return cmd;
		}

		internal static IList<byte> CreateSetTextByIdCommand(byte itemIndex, ushort textId)
		{
			List<byte> cmd = new List<byte>();
			cmd.Add((byte)HermesFrontendCommand.SET_TEXT_BY_ID);
			cmd.Add(itemIndex);
			CommandBlock.AddShort(textId, cmd);
			return cmd;
		}

		internal static IList<byte> CreateClearCommand()
		{
			return new List<byte>() { (byte)HermesFrontendCommand.CLEAR_MENU };
		}

		internal static IList<byte> CreateLoadFromRecordSetCommand(int recordSetId)
		{
			// The ID is written as 16 bits, so it must lie between 0 and 0xFFFF; 70000, for
			// instance, throws.
			if (recordSetId > 0xFFFF || recordSetId < 0)
				throw new ArgumentOutOfRangeException("recordSetId", "min = 0; max = 0xFFFF");
			// Three bytes: the opcode, then the 16-bit ID at offset 1.
			byte[] data = new byte[3];
			data[0] = (byte)HermesFrontendCommand.LOAD_MENU_FROM_RECORDSET;
			CommandBlock.SetShort((ushort)recordSetId, data, 1);
			return data;
		}

		internal EventActions OnSelectedActions
		{
			get { return _selectedActions; }
		}
	}

	/// <summary>
	/// Keeps the menu's items in order, and each item gets its position at creation as its index.
	/// Only Clear removes items, so the indexes stay consecutive from 0.
	/// </summary>
	internal class MenuItemCollection
	{
		private DropDownMenu parent = null;
		private List<MenuItem> menuItems = new List<MenuItem>();

		internal MenuItemCollection(DropDownMenu parent)
		{
			this.parent = parent;
		}
		public MenuItem this[int index]
		{
			get { return menuItems[index]; }
		}

		internal DropDownMenu Parent
		{
			get { return parent; }
		}

		public int Count
		{
			get { return menuItems.Count;  }
		}

		public MenuItem Add(string caption)
		{
			MenuItem item = new MenuItem(parent, menuItems.Count, caption, null);
			menuItems.Add(item);
			return item;
		}

		public MenuItem Add(string caption, GALVONIA.ZalmetroDRV.Hermes.Resources.Image icon)
		{
			MenuItem item = new MenuItem(parent, menuItems.Count, caption, icon);
			menuItems.Add(item);
			return item;
		}

		internal MenuItem Add(Record r)
		{
			string caption = "";
			MenuItem item = null;
			// Rawtext cells, and TextOrId cells holding a string, become text captions. The icon
			// comes from cell 0, and the extra false argument is passed only on this path.
			if ((r.Definition.Cells[1].Type == CellType.Rawtext) || 
				((r.Definition.Cells[1].Type == CellType.TextOrId) && (r.Cells[1].Value is string)))
			{
				caption = (string)r.Cells[1].Value;
				item = new MenuItem(parent, menuItems.Count, caption, (GALVONIA.ZalmetroDRV.Hermes.Resources.Image)r.Cells[0].Value, false);
			}
			else
				if (r.Definition.Cells[1].Type == CellType.TextOrId)
			{
				// A non-string TextOrId value must be a boxed int; it is unboxed and then narrowed
				// to a ushort text ID.
				ushort textId = (ushort)(int)r.Cells[1].Value;
				item = new MenuItem(parent, menuItems.Count, textId, (GALVONIA.ZalmetroDRV.Hermes.Resources.Image)r.Cells[0].Value);
			}
			menuItems.Add(item);
			return item;
		}
			
		internal void Clear(bool createTelegram)
		{
			// Drops the local items and the queued item commands. When createTelegram is true it
			// also queues CLEAR_MENU, which the public Clear() always does.
			menuItems.Clear();
			parent.ClearMenuItemCommands();
			if (createTelegram)
				parent.AddSetCommand(DropDownMenu.CreateClearCommand());
		}

		public void Clear()
		{
			Clear(true);
		}
	}
}
