/*
 * Builds the owner-drawn rows of a ListViewBase device list. Each item stores its GuiDevice in
 * Tag, copies the device's name, serial number, status and version texts into sub-items, and
 * paints itself in Draw. The colours depend on selection, the enabled flag and the network-upgrade
 * status. An optional in-row progress bar is controlled by ShowProgress, RefreshProgress and
 * HideProgress. RefreshProgress reads Device.Progress, ProgressCalculations derives the fill width
 * and the label, and only the changed areas are invalidated for Draw to repaint. Subclasses choose
 * their own icon and change how the available-version column is drawn, and ListViewItemOMB also
 * paints a channel number.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
	internal class ListViewItemBase : ListViewItem
	{
		private const int xMargin = 0;
		private const int yMargin = 0;

		/// <summary>
		/// When false, the row is drawn with the disabled foreground brushes; see brFore.
		/// </summary>
		private bool enabled = true;

		// Progressbar-bezogen
		private DordaDexProgressType progressType = DordaDexProgressType.None;
		private int progressValue = 0;
		private System.Drawing.Rectangle progressBounds = System.Drawing.Rectangle.Empty;
		private int drawWidth = 0;
		private int drawHeight = 0;
		private int decimals = 0;
		private string valueText = "%";
		private int progressMaximum = 100;
		/// <summary>
		/// Fraction of progressMaximum reached, kept between ProgressCalculations and Draw.
		/// </summary>
		private double fPercent = 0;
		/// <summary>
		/// Width in pixels of the filled part of the bar; the old* fields keep the previous values
		/// so RefreshProgress can invalidate just the difference.
		/// </summary>
		private int fillPosition = 0;
		private int oldFillPosition = 0;
		private string progressText = String.Empty;
		private string oldProgressText = String.Empty;
		private System.Drawing.SizeF sizeProgressText = System.Drawing.SizeF.Empty;
		private System.Drawing.SizeF oldSizeProgressText = System.Drawing.SizeF.Empty;
		private int textTop = 0;
		private int oldTextTop = 0;

		private static System.Drawing.Pen greyPen = null;
		private static System.Drawing.Font font = null;
		private static System.Drawing.SolidBrush brProgress = null;
		private static System.Drawing.Drawing2D.Blend blend = null;
		private System.Drawing.Drawing2D.LinearGradientBrush sliderGradientBrush = null;

		protected static System.Drawing.Brush brRed = null;
		protected static System.Drawing.Brush brGray = null;

		public ListViewItemBase(GuiDevice device)
		{
			// Sub-item 0 is the item's own text, so these become sub-items 1 to 6: name, serial
			// number, status, version, available version and an empty one; Draw and RefreshDevice
			// address them by these indexes.
			SubItems.Add(device.NameAsText);
			SubItems.Add(device._device.SerialnumberAsText);
			SubItems.Add(device.StatusAsText);
			SubItems.Add(device.Version);
			SubItems.Add(device.AvailableVersion);
			SubItems.Add("");
			// Tag holds the GuiDevice; the GuiDevice and Device properties below read it back from
			// here.
			base.Tag = device;
			base.BackColor = System.Drawing.Color.Transparent;
			this.ForeColor = System.Drawing.Color.Transparent;

			blend = new System.Drawing.Drawing2D.Blend(3);
			blend.Factors = new float[] { 0.3F, 1.0F, 0.5F };
			blend.Positions = new float[] { 0.0F, 0.6F, 1.0F };
		}

		/// <summary>
		/// Creates the shared brushes and pen once for all rows.
		/// </summary>
		static ListViewItemBase()
		{
			brRed = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
			brGray = new System.Drawing.SolidBrush(System.Drawing.Color.Gray);
			
			greyPen = new System.Drawing.Pen(System.Drawing.Color.LightGray);

			brProgress = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

			blend = new System.Drawing.Drawing2D.Blend(3);
			blend.Factors = new float[] { 0.3F, 1.0F, 0.5F };
			blend.Positions = new float[] { 0.0F, 0.6F, 1.0F };
		}

		/// <summary>
		/// Selected rows use the highlight background; otherwise rows whose device advises a
		/// network downgrade or a device replacement get the error background.
		/// </summary>
		protected System.Drawing.Brush brBack
		{
			get
			{
				if (this.Selected)
				{
					return ListViewBase.BrBackHigh;
				}
				else
				{
					if (this.Device.UpgradeNetworkStatus == EldaTor.Device.StatiUpgradeNetwork.downgrade_net10_recomended ||
						this.Device.UpgradeNetworkStatus == EldaTor.Device.StatiUpgradeNetwork.device_replace_recomended)
						return ListViewBase.BrBackError;
					return ListViewBase.BrBack;
				}
			}
		}
		
		/// <summary>
		/// Selected and unselected rows follow the same rules with different brushes. A disabled
		/// row always uses the disabled brush. Otherwise red marks a recommended or required
		/// upgrade, and white is used on the error background that brBack picks for downgrade or
		/// replace.
		/// </summary>
		protected System.Drawing.Brush brFore
		{
			get
			{
				if (this.Selected)
				{
					if (this.enabled)
					{
						if (this.Device.UpgradeNetworkStatus == EldaTor.Device.StatiUpgradeNetwork.upgrade_net11_recomended ||
							this.Device.UpgradeNetworkStatus == EldaTor.Device.StatiUpgradeNetwork.upgrade_net11_required)
							return new System.Drawing.SolidBrush(System.Drawing.Color.Red);
						return ListViewBase.BrForeHigh;
					}
					return ListViewBase.BrForeHighDisabled;
				}
				else
				{
					if (this.enabled)
					{
						if (this.Device.UpgradeNetworkStatus == EldaTor.Device.StatiUpgradeNetwork.downgrade_net10_recomended ||
						this.Device.UpgradeNetworkStatus == EldaTor.Device.StatiUpgradeNetwork.device_replace_recomended)
							return new System.Drawing.SolidBrush(System.Drawing.Color.White);
						if (this.Device.UpgradeNetworkStatus == EldaTor.Device.StatiUpgradeNetwork.upgrade_net11_recomended ||
							this.Device.UpgradeNetworkStatus == EldaTor.Device.StatiUpgradeNetwork.upgrade_net11_required)
							return new System.Drawing.SolidBrush(System.Drawing.Color.Red);
						return ListViewBase.BrFore;
					}
					return ListViewBase.BrForeDisabled;
				}
			}
		}

		/// <summary>
		/// Derives everything Draw needs for the bar from progressValue, progressMaximum, drawWidth
		/// and drawHeight, so RefreshProgress must set those first; the previous values are kept
		/// for partial invalidation.
		/// </summary>
		private void ProgressCalculations()
		{
			fPercent = (double)this.progressValue / (double)this.progressMaximum;

			oldFillPosition = fillPosition;
			// (progressMaximum / 100) is integer division, giving 1 for Percent; e.g. value 40 of
			// 100 with a 200-pixel bar gives 0.4 * 200 * 1 = 80 pixels filled.
			fillPosition = (int)(fPercent * drawWidth * (progressMaximum / 100));

			oldProgressText = progressText;
			// Rounded to the current decimals, e.g. 0.4567 with 0 decimals gives "46" followed by
			// valueText.
			progressText = (Math.Round(fPercent * 100, decimals)).ToString() + valueText;
			// A temporary Graphics of the list is needed only to measure the label, and it is
			// disposed right after.
			System.Drawing.Graphics g = this.ListView.CreateGraphics();
			oldSizeProgressText = sizeProgressText;
			sizeProgressText = g.MeasureString(progressText, this.Font);
			g.Dispose();
			
			oldTextTop = textTop;
			// Centres the label vertically, e.g. height 18 and text height 13 give (int)5.0 / 2 =
			// 2.
			textTop = (int)(this.progressBounds.Height - sizeProgressText.Height) / 2;

			// The gradient brush is built only for a non-empty fill, since LinearGradientBrush
			// rejects a zero-width rectangle; Draw likewise uses it only when fillPosition > 0.
			if (fillPosition > 0)
			{
				sliderGradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, fillPosition, drawHeight), System.Drawing.Color.Gray, System.Drawing.Color.Yellow, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
				sliderGradientBrush.Blend = blend;
			}

		}

		protected ListViewBase ListViewBase { get { return (ListViewBase)this.ListView; } }
		protected virtual System.Drawing.Bitmap Icon { get { return Galvonia.DordaDex.GUI.Resources.unknown; } }
		internal bool Enabled
		{
			// Repaints the row only when the value actually changes.
			set { if (value != enabled) this.ListView.Invalidate(this.Bounds); enabled = value; }
			get { return enabled; }
		}
		internal bool HasProgress{get{return ! (this.progressType == DordaDexProgressType.None);}}

		/// <summary>
		/// Starts the bar from zero. Percent shows whole percent out of 100, and RangeCheck shows
		/// one decimal with a per-second unit out of 1000. Any other type keeps the previous label
		/// settings.
		/// </summary>
		internal void ShowProgress(DordaDexProgressType progressType)
		{
            AlroVo.ZalmetroLog.WriteLine("SHOWPROGRESS " + progressType.ToString());
            this.progressType = progressType;
            this.Device.Progress = 0;
            switch (progressType)
            {
                case DordaDexProgressType.Percent:
                    decimals = 0;
                    valueText = ResourcesLocalized.percent_sign;
                    progressMaximum = 100;
                    break;
                case DordaDexProgressType.RangeCheck:
					decimals = 1;
					valueText = ResourcesLocalized.tels_per_sec;
					progressMaximum = 1000;
					break;
			}
			// Computes the bar for the new type and invalidates the changed part so it appears.
			RefreshProgress(false);
		}

		internal void HideProgress()
		{
			EldaTor.Device device = this.Device;
            AlroVo.ZalmetroLog.WriteLine("HIDE PROGRESS: " + device.Serialnumber + " progressType=" + progressType + 
                (device.Category == EldaTor.Device.DeviceCategories.ombs ? " Stack-Trace:\n" + AlroVo.ZalmetroLog.GetStackTrace() : ""));
            // The bar area is invalidated only if a bar was showing, so that Draw repaints it
            // without the bar.
            if (this.progressType != DordaDexProgressType.None)
			{
				this.progressType = DordaDexProgressType.None;
				this.ListView.Invalidate(ListViewBase.BoundsOfProgressBar(this.Index));
			}
		}

		/// <summary>
		/// Re-reads the bar bounds and the device's progress, then recomputes. fromResize
		/// invalidates the whole bar because its geometry may have changed; otherwise only the
		/// changed strip and label are invalidated. Does nothing while no progress is shown.
		/// </summary>
		internal void RefreshProgress(bool fromResize)
		{
			if (this.HasProgress)
			{
				System.Drawing.Rectangle r = ListViewBase.BoundsOfProgressBar(this.Index);
				// Shrinking by one pixel on each side leaves a border of the gray bar background
				// around the fill and label.
				r.Inflate(-1, -1);
				this.progressBounds = r;

				drawWidth = this.progressBounds.Width;
				drawHeight = this.progressBounds.Height;

				EldaTor.Device device = Device;
				int oldProgressValue = progressValue;
				// Negative progress values are shown by their magnitude.
				if(device.Progress<0)
					progressValue = -device.Progress;
				else
					progressValue = device.Progress;
					
				ProgressCalculations();

				if (fromResize)
				{
					this.ListView.Invalidate(ListViewBase.BoundsOfProgressBar(this.Index));
				}
				else
				{
					// Only the strip between the old and the new fill edge is invalidated, plus
					// the wider of the old and new label rectangles, to keep repaints small. When
					// the value shrinks the strip runs from the new edge to the old one.
					if (oldProgressValue != progressValue)
					{
						System.Drawing.Rectangle r1 = new System.Drawing.Rectangle(progressBounds.Left + Math.Min(oldFillPosition, fillPosition), progressBounds.Top, Math.Abs(fillPosition - oldFillPosition), drawHeight);
						this.ListView.Invalidate(r1);

						if (oldProgressText != progressText)
						{
							// The old rectangle uses oldTextTop and the new one uses textTop, so
							// each matches where that label was actually drawn.
							if (oldSizeProgressText.Width > sizeProgressText.Width)
							{
								this.ListView.Invalidate(
									new System.Drawing.Rectangle(
										progressBounds.Left + (int)((drawWidth - oldSizeProgressText.Width) / 2),
										progressBounds.Top + oldTextTop,
										(int)oldSizeProgressText.Width, (int)oldSizeProgressText.Height)
										);
							}
							else
							{
								this.ListView.Invalidate(
									new System.Drawing.Rectangle(
										progressBounds.Left + (int)((drawWidth - sizeProgressText.Width) / 2),
										progressBounds.Top + textTop,
										(int)sizeProgressText.Width, (int)sizeProgressText.Height)
										);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when the layout changes, so that a visible bar is recomputed with the new bounds
		/// and fully repainted.
		/// </summary>
		internal void Resize()
		{
			if (this.HasProgress)
				RefreshProgress(true);
		}

		/// <summary>
		/// Draws sub-item 5, greyed when the device already runs a newer version than the available
		/// firmware.
		/// </summary>
		internal virtual void DrawAviableVersionItem(System.Windows.Forms.DrawListViewItemEventArgs e, EldaTor.Device device)
		{
			System.Drawing.Font font = ListViewBase.GuiFont;
			System.Drawing.Brush forBrush = this.brFore;

			if (device.DeviceVersion > device.AvailableFirmwareVersion) forBrush = brGray;
			e.Graphics.DrawString(e.Item.SubItems[5].Text, font, forBrush, this.ListViewBase.BoundsOfSubItem(e.ItemIndex, 5), ListViewBase.SfText);
		}

		internal virtual void DrawVersionItem(System.Windows.Forms.DrawListViewItemEventArgs e, EldaTor.Device device)
		{
			System.Drawing.Font font = ListViewBase.GuiFont;
			System.Drawing.Brush forBrush = this.brFore;

			// Red marks an available update the device can install. It is skipped when the
			// background brush is itself red, which BrushColourEquals can detect only for solid
			// brushes.
			if (device.DeviceVersion < device.AvailableFirmwareVersion && !this.BrushColourEquals(this.brBack, brRed) && device.CanUpdateFirmware) forBrush = brRed;
			e.Graphics.DrawString(e.Item.SubItems[4].Text, font, forBrush, this.ListViewBase.BoundsOfSubItem(e.ItemIndex, 4), ListViewBase.SfText);
		}

		/// <summary>
		/// Compares colours only when both are SolidBrush; any other brush type compares as false.
		/// </summary>
		private bool BrushColourEquals(System.Drawing.Brush brush1, System.Drawing.Brush brush2)
		{
			System.Drawing.SolidBrush solidBrush1 = brush1 as System.Drawing.SolidBrush;
			System.Drawing.SolidBrush solidBrush2 = brush2 as System.Drawing.SolidBrush;

			if (solidBrush1 != null && solidBrush2 != null)
			{
				return solidBrush1.Color == solidBrush2.Color;
			}
			return false;
		}

		/// <summary>
		/// Paints the row by hand. RefreshProgress runs first so the bar values match the device
		/// before anything is drawn.
		/// </summary>
		internal virtual void Draw(System.Windows.Forms.ListView sender, System.Windows.Forms.DrawListViewItemEventArgs e)
		{
			this.RefreshProgress(false);

			// The background stops where the progress bar starts, so the bar's own gray fill is
			// not overpainted.
			System.Drawing.Rectangle rBounds = new System.Drawing.Rectangle(e.Bounds.Left, e.Bounds.Top, e.Bounds.Width - (HasProgress ? ListViewBase.BoundsOfProgressBar(e.ItemIndex).Width : 0), e.Bounds.Height);
			e.Graphics.FillRectangle(this.brBack, rBounds);
			e.Graphics.DrawImage(this.Icon, new System.Drawing.Rectangle(e.Bounds.Left, e.Bounds.Top, ListView.Columns[0].Width - 1, e.Bounds.Height - 1));
			e.Graphics.DrawString(e.Item.SubItems[1].Text, ListViewBase.GuiFont, this.brFore, this.ListViewBase.BoundsOfSubItem(e.ItemIndex, 1), ListViewBase.SfText);
			e.Graphics.DrawString(e.Item.SubItems[2].Text, ListViewBase.GuiFont, this.brFore, this.ListViewBase.BoundsOfSubItem(e.ItemIndex, 2), ListViewBase.SfText);
			e.Graphics.DrawString(this.GuiDevice.StatusAsText, ListViewBase.GuiFont, this.brFore, this.ListViewBase.BoundsOfSubItem(e.ItemIndex, 3), ListViewBase.SfText);
			
			EldaTor.Device device = this.Device;
			// The version columns are drawn only when the GuiDevice has a device behind it.
			if (device != null)
			{
				DrawVersionItem(e, device);
				DrawAviableVersionItem(e, device);
			}

			if (this.HasProgress)
			{
				e.Graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.Gray), ListViewBase.BoundsOfProgressBar(e.ItemIndex));

				// The label font is taken lazily from the list once, and is shared by all rows
				// through the static field.
				if (font == null) font = ListView.Font;
                if (fillPosition > 0) e.Graphics.FillRectangle(sliderGradientBrush, progressBounds.Left, progressBounds.Top, fillPosition, drawHeight);

				int xPos = progressBounds.Left + (int)((drawWidth - this.sizeProgressText.Width) / 2);
				int yPos = progressBounds.Top + textTop;

				System.Drawing.Rectangle r = new System.Drawing.Rectangle(
					progressBounds.Left,
					yPos ,
					fillPosition,
					drawHeight);

				// The label is drawn twice with different clips: black over the filled part, then
				// white over the unfilled part to its right, so it stays readable where the fill
				// edge crosses it.
				e.Graphics.SetClip(r);
				e.Graphics.DrawString(progressText, font, new System.Drawing.SolidBrush(System.Drawing.Color.Black),
					xPos, yPos);

				r.X = r.X + r.Width;
				r.Width = progressBounds.Width;

				e.Graphics.SetClip(r);
				e.Graphics.DrawString(progressText, font, new System.Drawing.SolidBrush(System.Drawing.Color.White),
					xPos, yPos);

				// Restores a clip of the row bounds for later drawing on this Graphics.
				e.Graphics.SetClip(this.Bounds);
			}
		}

		/// <summary>
		/// Stores the new device and updates each text sub-item, invalidating a column only when
		/// its text changes, so a refresh with unchanged data causes no repaint.
		/// </summary>
		internal virtual void RefreshDevice(EldaTor.Device device)
		{
			this.GuiDevice._device = device;
			if (this.SubItems[1].Text != this.GuiDevice.NameAsText) this.ListView.Invalidate(ListViewBase.BoundsOfSubItem(Index, 1));
			this.SubItems[1].Text = this.GuiDevice.NameAsText;
			if (this.SubItems[2].Text != device.SerialnumberAsText) this.ListView.Invalidate(ListViewBase.BoundsOfSubItem(Index, 2));
			this.SubItems[2].Text = device.SerialnumberAsText;
			if (this.SubItems[3].Text != this.GuiDevice.StatusAsText) this.ListView.Invalidate(ListViewBase.BoundsOfSubItem(Index, 3));
			this.SubItems[3].Text = this.GuiDevice.StatusAsText;
			if (this.SubItems[4].Text != this.GuiDevice.Version) this.ListView.Invalidate(ListViewBase.BoundsOfSubItem(Index, 4));
			this.SubItems[4].Text = this.GuiDevice.Version;
			if (this.SubItems[5].Text != this.GuiDevice.AvailableVersion) this.ListView.Invalidate(ListViewBase.BoundsOfSubItem(Index, 5));
			this.SubItems[5].Text = this.GuiDevice.AvailableVersion;
		}

		public GuiDevice GuiDevice
		{
			get { return (GuiDevice)base.Tag; }
			set { base.Tag = value; }
		}

		public EldaTor.Device Device
		{
			// Assigning Device replaces it and refreshes the row via RefreshDevice, including in
			// subclasses.
			set { RefreshDevice(value); }
			get { return this.GuiDevice._device; }
		}
	}

	internal class ListViewItemHandheld : ListViewItemBase
	{
		/// <summary>
		/// Strikeout copy of the GUI font, built once in the static constructor.
		/// </summary>
		private static System.Drawing.Font fontStrikeout = null;

		public ListViewItemHandheld(GuiDevice device)
			: base(device)
		{
			// Replaces the name column with the mobile device's Name, which RefreshDevice below
			// reapplies after each refresh.
			this.SubItems[1].Text = ((GuiMobileDevice)GuiDevice).Name;
		}

		static ListViewItemHandheld()
		{
			fontStrikeout = new System.Drawing.Font(Galvonia.DordaDex.GUI.ListViewBase.GuiFont, System.Drawing.FontStyle.Strikeout);
		}

		/// <summary>
		/// Picks the icon by device type. For HERMES and CAESAR, emulation takes precedence, then
		/// Bluetooth, then whether the device is connected over IP. Types not listed give null.
		/// </summary>
		protected override System.Drawing.Bitmap Icon
		{
			get 
			{
				EldaTor.Device device = GuiDevice._device;
				switch (device.Devicetype)
				{
					case EldaTor.Device.DeviceType.HERMES:
					case EldaTor.Device.DeviceType.CAESAR:
						EldaTor.DeviceHermes deviceHermes = (EldaTor.DeviceHermes)device;
						if (deviceHermes.IsEmulation)
						{
							return global::Galvonia.DordaDex.GUI.Resources.sol_radio_emulation;
						}
						else
						{
							if (deviceHermes.HasBluetooth)
							{
								if( deviceHermes.isConnectedViaIP())
									return global::Galvonia.DordaDex.GUI.Resources.solplus_ip;
								return global::Galvonia.DordaDex.GUI.Resources.solplus_radio;
							}
							else
							{
								if (deviceHermes.isConnectedViaIP())
									return global::Galvonia.DordaDex.GUI.Resources.sol_ip;

								return global::Galvonia.DordaDex.GUI.Resources.sol_radio;
							}
						}
					case EldaTor.Device.DeviceType.DON:
						EldaTor.DeviceHandheld deviceDon = (EldaTor.DeviceHandheld)device;
						if (deviceDon.IsEmulation) return global::Galvonia.DordaDex.GUI.Resources.Don_emulation;
						return global::Galvonia.DordaDex.GUI.Resources.don;

					case EldaTor.Device.DeviceType.LEO:
						return global::Galvonia.DordaDex.GUI.Resources.Leo;

					case EldaTor.Device.DeviceType.LEO_2:
						return global::Galvonia.DordaDex.GUI.Resources.leo2;

					case EldaTor.Device.DeviceType.MAX:
						EldaTor.DeviceHandheld handheldDevice = (EldaTor.DeviceHandheld)device;
						if (handheldDevice.IsEmulation) return global::Galvonia.DordaDex.GUI.Resources.Max_emulation;
						return global::Galvonia.DordaDex.GUI.Resources.Max;
						
					case EldaTor.Device.DeviceType.RF_PRINTERSTATION:
						return global::Galvonia.DordaDex.GUI.Resources.RF_Printerstation;
				}
				return null;
			}
		}

		/// <summary>
		/// The available version is shown in red unless updates are Allowed, and a DeviceHermes
		/// with NoUpdate gets the strikeout font.
		/// </summary>
		internal override void DrawAviableVersionItem(System.Windows.Forms.DrawListViewItemEventArgs e, EldaTor.Device device)
		{
			System.Drawing.Font font = ListViewBase.GuiFont;
			System.Drawing.Brush forBrush = this.brFore;

			EldaTor.DeviceHandheld dh = device as EldaTor.DeviceHandheld;
			if (dh != null)
			{
				if (dh.UpdateMode != EldaTor.Device.UpdateModes.Allowed) forBrush = ListViewItemHandheld.brRed;
				if (dh is EldaTor.DeviceHermes && dh.UpdateMode == EldaTor.Device.UpdateModes.NoUpdate)
					font = fontStrikeout;
			}

			e.Graphics.DrawString(e.Item.SubItems[5].Text, font, forBrush, this.ListViewBase.BoundsOfSubItem(e.ItemIndex, 5), ListViewBase.SfText);
		}

		internal override void RefreshDevice(EldaTor.Device device)
		{
			// The base sets sub-item 1 to NameAsText, so the mobile Name is compared and set again
			// here; a repaint happens only when the two differ.
			base.RefreshDevice(device);
			if (this.SubItems[1].Text != ((GuiMobileDevice)GuiDevice).Name) this.ListView.Invalidate(ListViewBase.BoundsOfSubItem(Index, 1));
			this.SubItems[1].Text = ((GuiMobileDevice)GuiDevice).Name;
		}
	}

	internal class ListViewItemOMB : ListViewItemBase
	{
		private bool onlyRead = false;
		private bool duplicateChannel = false;
		/// <summary>
		/// Color.Empty means no channel background is filled in Draw.
		/// </summary>
		private System.Drawing.Color backColorChannel = System.Drawing.Color.Empty;
		/// <summary>
		/// Measured width of "99", computed on the first Draw and reused to right-align channel
		/// numbers.
		/// </summary>
		private System.Drawing.SizeF sMax = System.Drawing.SizeF.Empty;

		public ListViewItemOMB(GuiDevice device, System.Windows.Forms.ImageList imsgList)
			: base(device)
		{
			ImageIndex = 0;
			// Inserting at 5 shifts the sub-items that were at 5 and 6 up by one.
			SubItems.Insert(5, new ListViewItem.ListViewSubItem(this, ((GuiNetworkDevice)device).Channel.ToString()));
		}

		protected override System.Drawing.Bitmap Icon { get { return Resources.omb; } }

		internal System.Drawing.Color BackColorChannel
		{
			set
			{
				if (backColorChannel != value) ListView.Invalidate(ListViewBase.BoundsOfSubItem(Index, 5));
				backColorChannel = value;
			}
		}

		internal bool DuplicateChannel { get { return duplicateChannel; } set { duplicateChannel = value; } }
		internal bool OnlyRead { get { return onlyRead; } set { onlyRead = value; } }

		/// <summary>
		/// Draws the base row, then the channel number over sub-item 6's bounds with an optional
		/// background colour.
		/// </summary>
		internal override void Draw(System.Windows.Forms.ListView sender, System.Windows.Forms.DrawListViewItemEventArgs e)
		{
			base.Draw(sender, e);

			System.Drawing.Rectangle channelBounds = ListViewBase.BoundsOfSubItem(e.ItemIndex, 6);
			if (!backColorChannel.IsEmpty) e.Graphics.FillRectangle(new System.Drawing.SolidBrush(backColorChannel), channelBounds);
			if (sMax.Width == 0) sMax = e.Graphics.MeasureString("99", ListViewBase.GuiFont);

			int x = ((EldaTor.DeviceRouter)GuiDevice._device).Channel;
			string strText = x.ToString();
			System.Drawing.SizeF sTextReal = e.Graphics.MeasureString(strText, ListViewBase.GuiFont);
			// Right-aligns the number inside a centred slot as wide as "99". E.g. column 40, slot
			// 14, "7" 7 wide gives left + 13 + 14 - 7 = left + 20, so its right edge matches where
			// "99" would end.
			float xPos = channelBounds.Left + (channelBounds.Width - sMax.Width) / 2 + sMax.Width - sTextReal.Width;
			float yPos = channelBounds.Top + (channelBounds.Height - sTextReal.Height) / 2;
			e.Graphics.DrawString(strText, ListViewBase.GuiFont, brFore, xPos, yPos);
		}

		internal override void DrawAviableVersionItem(System.Windows.Forms.DrawListViewItemEventArgs e, EldaTor.Device device)
		{
			// For devices of type OMB the available version is always grey; other types use the
			// base colouring.
			if (device.Devicetype == EldaTor.Device.DeviceType.OMB)
			{
				e.Graphics.DrawString(e.Item.SubItems[5].Text, ListViewBase.GuiFont, ListViewItemBase.brGray, this.ListViewBase.BoundsOfSubItem(e.ItemIndex, 5), ListViewBase.SfText);
			}
			else base.DrawAviableVersionItem(e, device);
		}

		internal override void RefreshDevice(EldaTor.Device device)
		{
			base.RefreshDevice(device);
			int x = ((EldaTor.DeviceRouter)device).Channel;
			string strText = x.ToString();

			// On a channel change the column is invalidated and the list checks for duplicate
			// channels before the new text is stored.
			if (this.SubItems[6].Text != strText)
			{
				ListView.Invalidate(ListViewBase.BoundsOfSubItem(Index, 6));
				((ListViewOMBs)this.ListView).CheckDuplicateChannels();
				this.SubItems[6].Text = strText;
			}
			// The row is enabled only for a device in normal status that is not marked read-only;
			// the Enabled setter repaints on change.
			Enabled = (device.Status == EldaTor.Device.Stati.normal && !onlyRead);
		}
	}

	internal class ListViewItemOMROMT : ListViewItemBase
	{
		public ListViewItemOMROMT(GuiDevice device)
			: base(device)
		{

		}

		/// <summary>
		/// Uses the GuiNetworkDevice's own image, and falls back to the base icon when Tag holds
		/// another kind of GuiDevice.
		/// </summary>
		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				GuiNetworkDevice device = this.Tag as GuiNetworkDevice;
				if (device == null) return base.Icon;
				return (System.Drawing.Bitmap)device.Image;
			}
		}

		internal override void DrawAviableVersionItem(System.Windows.Forms.DrawListViewItemEventArgs e, EldaTor.Device device)
		{
			// With NoUpdate nothing is drawn, so the column shows only the row background that
			// Draw already filled.
			if( device.UpdateMode != EldaTor.Device.UpdateModes.NoUpdate) base.DrawAviableVersionItem(e, device);
		}
	}
}
