/*
 * A WinForms main window that shows the devices of a radio network, found by the EldaTor library,
 * in three list views: routers/OMTs, OMBs and handhelds. It also lets the user set the serial
 * port, baud rate, code page, host port, menucard and beltprinter images. Startup runs in this
 * order: the constructor reads the config and the arguments, OnLoad fills the controls and applies
 * saved settings, and OnShown connects. From then on, library events arrive on other threads and
 * are passed to the UI thread with BeginInvoke before they touch controls. Device actions, the
 * delayed network check and the shutdown lock work together through _actionInprogress,
 * _networkCheckInprogress, _networkCheckTimerPending and PreventOrAllowShutdown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;

using EldaTor;
using AlroVo;
using Galvonia.DordaDex.GUI;

namespace Galvonia.DordaDex.GUI
{
	/// <summary>
	/// Main form. Settings are read from and written to ConfigData as the user changes them. The
	/// EldaTor singleton does the device work and reports back through the events wired in
	/// EldaTorEvents.
	/// </summary>
	public class DordaDex : System.Windows.Forms.Form
	{
		#region Fields
		/// <summary>
		/// Persisted settings. The setters below change a value here and then call Write, so each
		/// change is stored at once.
		/// </summary>
		ConfigData config = new ConfigData();
		/// <summary>
		/// The shared library instance from LibManager. Every handler wired in EldaTorEvents
		/// listens to it, and the settings methods push values into it.
		/// </summary>
		EldaTor.EldaTor _eldaTor = LibManager.EldaTorInstance;
		/// <summary>
		/// Warnings collected during OnLoad, one per line. OnActivated shows them in a single
		/// message box and then clears them.
		/// </summary>
		private string _startup_error_messages = string.Empty;
		/// <summary>
		/// Set by eldaTor_OmanDRVError. While it is true, OnLoad skips its remaining setup steps
		/// and then closes the form and exits the application.
		/// </summary>
		private bool _breakDown = false;
		/// <summary>
		/// False while any list reports PreventsShutdown. PreventOrAllowShutdown derives
		/// ControlBox, the Exit item and the settings controls from it.
		/// </summary>
		private bool _shutdownAllowed = true;
		/// <summary>
		/// Becomes true once the background read of firmware versions completes. The drop-down
		/// menus pass it on so their items can be enabled.
		/// </summary>
		private bool _fwVersionsAreInitialized = false;
		/// <summary>
		/// Backup path for printer image A, set to the image path plus ".save" in
		/// SetupFirmwarePath. LoadBeltprinterImage moves the previous image here.
		/// </summary>
		private string savePrinterImageA = string.Empty;
		private string savePrinterImageB = string.Empty;
		/// <summary>
		/// Remembers that a driver error has been shown. During initialization, this limits the
		/// message to the first error.
		/// </summary>
		private bool omanDrvError = false;
		/// <summary>
		/// True until the form is first activated. A COM-port error arriving earlier is offered as
		/// a Yes/No question instead of a plain error message.
		/// </summary>
		private bool _initialization = true;

		/// <summary>
		/// A network check was requested while it could not start. It is started again when the
		/// blocking action or check ends.
		/// </summary>
		private bool _networkCheckTimerPending = false;
		/// <summary>
		/// True while a device action is running. CheckEnableDisableItems sets and clears it, and
		/// TriggerNetworkCheckTimer reads it.
		/// </summary>
		private volatile bool _actionInprogress = false;
		/// <summary>
		/// True between the sync timer's ActionStarted and ActionFinished events, that is, while
		/// the upgrade manager's network check runs.
		/// </summary>
		private bool _networkCheckInprogress = false;
		/// <summary>
		/// Coordinates firmware upgrades and network checks across the OMB and router lists. The
		/// same instance is given to both lists in the constructor.
		/// </summary>
		private UpgradeManager _upgradeManager;
		/// <summary>
		/// Timer wrapper that runs the upgrade manager on the UI synchronization context when
		/// ZalmetroTimer fires it. Its start and finish events drive _networkCheckInprogress.
		/// </summary>
		private SyncContextTimerUser _upgradeManagerSyncTimer;
		private System.ComponentModel.IContainer components = null;
		#endregion

		#region Designer-controls
		private System.Windows.Forms.MenuStrip mainMenu;
		private System.Windows.Forms.StatusStrip statusBar;
		private System.Windows.Forms.TabControl tabOmanGui;
		private System.Windows.Forms.TabPage tpDevices;
		private System.Windows.Forms.TabPage tpBeltprinterImages;
		private System.Windows.Forms.SplitContainer split1;
		/// <summary>
		/// List of routers/OMTs in the left pane of split1. Also reachable through LvOMRsOMTs for
		/// other classes.
		/// </summary>
		private ListViewOMRsOMTs lvOMRsOMTs;
		private System.Windows.Forms.SplitContainer split2;
		private ListViewHandhelds lvHandhelds;
		private System.Windows.Forms.ToolStripMenuItem mnuFile;
		private System.Windows.Forms.ToolStripMenuItem mnuFileExit;
		private ListViewOMBs lvOMBs;
		private System.Windows.Forms.ToolStripDropDownButton dropDownComPort;
		private System.Windows.Forms.ToolStripDropDownButton dropDownBaudRate;
		private System.Windows.Forms.ToolStripStatusLabel toolStripLabelCodePage;
		private System.Windows.Forms.ToolStripStatusLabel statusLabelStatus;
		private System.Windows.Forms.Label lblShutdownNotPossible;
		private System.Windows.Forms.ToolStripStatusLabel tsSeparator1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripLabelBaudCodepage;
		private System.Windows.Forms.ToolStripStatusLabel tsSeparator2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileDevices;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileRequestLogfiles;
		private System.Windows.Forms.ToolStripMenuItem mnuOMB;
		private System.Windows.Forms.ToolStripMenuItem mnuOMRAndOMT;
		private System.Windows.Forms.ToolStripMenuItem mnuFirmware;
		private System.Windows.Forms.ToolStripMenuItem mnuHelp;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileUpgradeFirmware;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileAbortUpgradingFirmware;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileRequestStatus;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileRequestSetup;
		private System.Windows.Forms.ToolStripMenuItem mnuOMBUpgradeFirmware;
		private System.Windows.Forms.ToolStripMenuItem mnuOMBCabletest;
		private System.Windows.Forms.ToolStripMenuItem mnuOMBNetworkupdate;
		private System.Windows.Forms.ToolStripMenuItem mnuOMRAndOMTUpgradeFirmware;
		private System.Windows.Forms.ToolStripMenuItem mnuOMRAndOMTNetworkupdate;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileUpdateBeltprinterImages;
		private System.Windows.Forms.ToolStripMenuItem mnuHelpContents;
		private System.Windows.Forms.ToolStripMenuItem mnuHelpAbout;
		private System.Windows.Forms.Panel panelBeltprinterImageB;
		private System.Windows.Forms.Button btnLoadBeltprinterImageB;
		private System.Windows.Forms.Panel panelBeltprinterImageA;
		private System.Windows.Forms.Button btnLoadBeltprinterImageA;
		private System.Windows.Forms.Label lblBeltprinterImageB;
		private System.Windows.Forms.Label lblBeltprinterImageA;
		/// <summary>
		/// File dialog reused by LoadBeltprinterImage for both images, so it keeps its last folder
		/// between uses.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog ofd;
		private System.Windows.Forms.TabPage tpOptions;
		private System.Windows.Forms.ToolStripStatusLabel statusLabelForceUpdate;
		private System.Windows.Forms.ToolStripStatusLabel tsSeparator4;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileAbortDownloadLogfiles;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox chkForceFirmware;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnBrowseMenucard;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label lblMenucard;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Panel panelUploadSpecification;
		private System.Windows.Forms.RadioButton radioUploadFont;
		private System.Windows.Forms.RadioButton radioUploadMenucard;
		private System.Windows.Forms.RadioButton radioUploadFirmware;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbCodepage;
		private System.Windows.Forms.ToolStripMenuItem mnuFileOpenLogFolder;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem mnuOMBChangeChannel;
		private System.Windows.Forms.ToolStripMenuItem mnuOMBOptions;
		private System.Windows.Forms.ToolStripMenuItem mnuTools;
		private System.Windows.Forms.ToolStripMenuItem mnuToolsChannelOptimizer;
		private System.Windows.Forms.CheckBox chkExtendedRangeCheck;
		/// <summary>
		/// Shows "host:port", or a localized label plus the port when no host name is set. Clicking
		/// it opens ChangeHostPort.
		/// </summary>
		private System.Windows.Forms.ToolStripSplitButton tssbHostPort;
		private System.Windows.Forms.ToolStripStatusLabel tsSeparator5;
		private System.Windows.Forms.ToolStripMenuItem mnuToolsCableUpdateClassicHHT;
		private System.Windows.Forms.ToolStripMenuItem mnuToolsRangelogAnalyzer;
		private System.Windows.Forms.ToolStripMenuItem mnuToolsOmanRescue;
		private System.Windows.Forms.ToolStripMenuItem mnuAutoConfiguration;
		private System.Windows.Forms.ToolStripMenuItem mnuMobileExportMenucard;
		private System.Windows.Forms.ToolStripMenuItem mnuToolsHHTSetup;

		#endregion
		#region Constructor
		/// <summary>
		/// The UI culture is set before InitializeComponent so that ApplyResources loads the
		/// localized texts for config.GUILanguage.
		/// </summary>
		public DordaDex(String[] args)
		{
			this.Cursor = Cursors.WaitCursor;

			config.Read();
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(config.GUILanguage);
			int ind = 0;

			// CheckArguments always moves ind forward (by two, or to the end or past it), so this
			// loop ends for any argument list.
			while (ind < args.Length)
				CheckArguments(args, ref ind);

			InitializeComponent();
			this.Cursor = Cursors.Default;

			// The executor gets this form so upgrade actions can run on the UI. The upgrade
			// manager then works on the two network-device lists.
			IUpgradeExecutor guiActionExecutor = new UpgradeExecutor(this, DialogService.Instance);
			_upgradeManager = new UpgradeManager(lvOMRsOMTs,
			                                     lvOMBs, DialogService.Instance, guiActionExecutor);
			// after initializing components, because we need this.Invoke
			_upgradeManagerSyncTimer = new SyncContextTimerUser(_upgradeManager, SynchronizationContext.Current);
			// These two handlers keep _networkCheckInprogress in step with the upgrade manager's
			// timed run, so TriggerNetworkCheckTimer does not start an overlapping check.
			_upgradeManagerSyncTimer.ActionStarted += new EventHandler<EventArgs>(_upgradeManagerSyncTimer_ActionStarted);
			_upgradeManagerSyncTimer.ActionFinished += new EventHandler<EventArgs>(_upgradeManagerSyncTimer_ActionFinished);

			lvOMBs.UpgradeManager = _upgradeManager;
			lvOMRsOMTs.UpgradeManager = _upgradeManager;
		}

		/// <summary>
		/// When the check ends and another one was requested in the meantime, the request is
		/// retried now. TriggerNetworkCheckTimer then either arms the timer or leaves the request
		/// pending if an action is still running.
		/// </summary>
		private void _upgradeManagerSyncTimer_ActionFinished(object sender, EventArgs e)
		{
			_networkCheckInprogress = false;
			if (_networkCheckTimerPending)
				TriggerNetworkCheckTimer();
		}

		private void _upgradeManagerSyncTimer_ActionStarted(object sender, EventArgs e)
		{
			_networkCheckInprogress = true;
		}

		/// <summary>
		/// Reads one "-option value" pair. An unknown option with a value is skipped silently. A
		/// lone trailing argument is skipped.
		/// </summary>
		private void CheckArguments(string[] args, ref int ind)
		{
			// Example: for {"-udp","4000","-soltimer"}, the first call sets the UDP port and moves
			// ind to 2. The next call finds only one argument left and sets ind to 3, which ends
			// the loop.
			ZalmetroLog.WriteLine("args.Length=" + args.Length + " ind=" + ind);
			// With fewer than two arguments left, the lone trailing argument is skipped.
			if (args.Length <= ind+1)
				ind = args.Length;
			else
			{
				ZalmetroLog.WriteLine("args[" + ind + "]=" + args[ind] + "   args[" + (ind+1) + "]=" + args[ind + 1]);
				try
				{
					// Options are compared with exact, case-sensitive strings. An unknown option
					// still moves ind past its value.
					if (args[ind] == "-udp")
						_eldaTor.ForceUDPPortForTest = Int32.Parse(args[ind + 1]);
					else if (args[ind] == "-com")
						_eldaTor.ForceCOMPortForTest = args[ind + 1];
					else if (args[ind] == "-soltimer")
						DeviceHermes.KeepAliveTimerSeconds = Int32.Parse(args[ind + 1]);

					ind += 2;	// skip argument and value!
				}
				catch
				{
					// A value that fails to parse, such as "-udp abc", puts ind past the end, so
					// the constructor loop stops and all later arguments are ignored.
					ind = args.Length+1;
				}
			}
		}
		#endregion

		#region Window-initializations and others
		/// <summary>
		/// Restores the saved window geometry. An empty rectangle or a splitter distance of 0 or
		/// less means nothing was saved, and the designer layout stays.
		/// </summary>
		private void InitForm()
		{
			bool maximized = config.Maximized;
			if (maximized)
				this.WindowState = FormWindowState.Maximized;
			Rectangle bounds = config.FormBounds;
			if (!bounds.Equals(Rectangle.Empty))
				this.Bounds = bounds;
			int splitterDistance = config.SplitterDistance1;
			if (splitterDistance > 0)
				split1.SplitterDistance = splitterDistance;
			splitterDistance = config.SplitterDistance2;
			if (splitterDistance > 0)
				split2.SplitterDistance = splitterDistance;
		}

		/// <summary>
		/// The timeouts are set before the events are wired, and both happen before any connection
		/// is started in OnShown.
		/// </summary>
		private void InitEldaTor()
		{
			_eldaTor.DefaultTimeout = config.DefaultTimeout;
			_eldaTor.HermesGetStatusTimeout = config.HermesGetStatusTimeout;

			// Init events!!!
			EldaTorEvents(true);
		}

		/// <summary>
		/// The config stores the enum name. An empty value falls back to CODEPAGE_850. A name that
		/// matches no enum member leaves the code page unset and the combo box unselected.
		/// </summary>
		private void CheckCodePageSettings()
		{
			string strCodepage = config.CodePage;
			if (String.IsNullOrEmpty(strCodepage))
				SetNewCodePage(EldaTor.EldaTor.Codepages.CODEPAGE_850);	// Set sure to the Libs codepage
			else
			{
				foreach (EldaTor.EldaTor.Codepages page in Enum.GetValues(typeof(EldaTor.EldaTor.Codepages)))
				{
					// The match is an exact string comparison against the enum member's name,
					// which is the same form SetNewCodePage writes back to the config.
					if (page.ToString().Equals(strCodepage))
					{
						try
						{
							SetNewCodePage(page);
						}
						catch(Exception ex)
						{
							System.Windows.Forms.MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Lists the ports the library reports and sorts them with COMPortsComparer before adding
		/// them. Clicking one goes to dropDownComPort_DropDownItemClicked.
		/// </summary>
		private void AddCOMPorts()
		{
			List<string> comports = new List<string>(EldaTor.EldaTor.getAvailableCOMPorts(true));
			comports.Sort(new COMPortsComparer());

			foreach (string comport in comports)
				dropDownComPort.DropDownItems.Add(new ToolStripMenuItem(comport));
		}

		/// <summary>
		/// No saved port marks the drop-down red and bold and adds a startup warning. A saved port
		/// is applied through SetNewComPort, and an exception is shown but not rethrown.
		/// </summary>
		private void CheckCOMPorts()
		{
			string comport = config.ComPort;

			if (string.IsNullOrEmpty(comport))
			{
				dropDownComPort.ForeColor = Color.Red;
				dropDownComPort.Font = new Font(dropDownComPort.Font, FontStyle.Bold);
				_startup_error_messages += ResourcesLocalized.please_choose_comport + Environment.NewLine;
			}
			else
			{
				try
				{
					SetNewComPort(comport);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		/// <summary>
		/// Each item text ends in the numeric rate after a space.
		/// dropDownBaudRate_DropDownItemClicked relies on this and parses the last space-separated
		/// token.
		/// </summary>
		private void AddBaudRates()
		{
			foreach (int baudrate in _eldaTor.getAvailableBaudrates())
				dropDownBaudRate.DropDownItems.Add(new ToolStripMenuItem(ResourcesLocalized.baudrate + " " + baudrate.ToString()));
		}

		/// <summary>
		/// The library is always given 57600 first, so it has a rate even when the config holds 0.
		/// In that case the drop-down is only marked red and bold.
		/// </summary>
		private void CheckBaudRates()
		{
			// Default-value: 57600 Baud
			_eldaTor.setBaudRate(57600);

			int baudrate = config.Baudrate;
			if (baudrate == 0)
			{
				dropDownBaudRate.ForeColor = Color.Red;
				dropDownBaudRate.Font = new Font(dropDownBaudRate.Font, FontStyle.Bold);
			}
			else
			{
				try
				{
					SetNewBaudRate(baudrate);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		/// <summary>
		/// Sizes the combo box to the widest localized code page name. Example: a widest name of
		/// 120 px and a scroll arrow of 17 px give Width 142 and DropDownWidth 125.
		/// </summary>
		private void AddCodepages()
		{
			ResourcesSupport support = new ResourcesSupport();
			Graphics graphics = cmbCodepage.CreateGraphics();
			int maxWidth = 0;

			foreach (EldaTor.EldaTor.Codepages cp in Enum.GetValues(typeof(EldaTor.EldaTor.Codepages)))
			{
				string sCodePage = support.CodepageToLocalizedString(cp);
				SizeF sizef = graphics.MeasureString(sCodePage, cmbCodepage.Font);

				cmbCodepage.Items.Add(sCodePage);
				if (maxWidth < sizef.Width)
					maxWidth = (int)sizef.Width;
			}

			cmbCodepage.Width = maxWidth + SystemInformation.HorizontalScrollBarArrowWidth + 5;
			cmbCodepage.DropDownWidth = maxWidth + 5;
		}

		/// <summary>
		/// The file is decoded, re-encoded as BMP into a memory stream, and the panel's background
		/// image is built from that copy. The file stream is then closed, so the file on disk can
		/// be moved or replaced by LoadBeltprinterImage.
		/// </summary>
		private void SetBeltprinterImage(Panel pnl, Label lbl, string path)
		{
			try
			{
				FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
				Bitmap bmp1 = (Bitmap)Image.FromStream(stream);
				MemoryStream stream2 = new MemoryStream();
				bmp1.Save(stream2, ImageFormat.Bmp);
				pnl.BackgroundImage = Image.FromStream(stream2);

				lbl.Visible = false;
				stream.Close();
				stream.Dispose();
				stream = null;
				GC.Collect();
			}
			catch (Exception ex)
			{
				lbl.Text = ex.Message;
				lbl.Visible = true;
			}
		}

		/// <summary>
		/// An invalid configured port is replaced by 25000 before it reaches the library. The
		/// config itself is not written here.
		/// </summary>
		private void SetHostNameAndPort()
		{
			if (!HostPort.CheckValidity(config.HostPort))
				config.HostPort = 25000;
			_eldaTor.HostName = config.Hostname;
			_eldaTor.ServerPort = config.HostPort;

			// Trim is called on config.Hostname, so a null host name would throw here.
			if (String.IsNullOrEmpty(config.Hostname.Trim()))
				tssbHostPort.Text = ResourcesLocalized.host_port + " " + config.HostPort.ToString();
			else
				tssbHostPort.Text = string.Format("{0}:{1}", config.Hostname, config.HostPort);
		}
		#endregion

		#region Setting values

		/// <summary>
		/// Resets the red, bold "not set" style, stores the rate and writes the config before
		/// passing the rate to the library.
		/// </summary>
		private void SetNewBaudRate(int baudrate)
		{
			dropDownBaudRate.ForeColor = SystemColors.ControlText;
			dropDownBaudRate.Font = new Font(dropDownBaudRate.Font, FontStyle.Regular);
			dropDownBaudRate.Text = baudrate.ToString() + " " + ResourcesLocalized.baud;
			config.Baudrate = baudrate;
			config.Write();

			_eldaTor.setBaudRate(baudrate);
		}

		/// <summary>
		/// Three cases: menucard selected shows the menucard text, firmware selected shows forced
		/// or not forced, and otherwise (the font radio) shows the font variant, again forced or
		/// not forced.
		/// </summary>
		private void SetLabelForceUpdateText()
		{
			if (radioUploadMenucard.Checked)
				statusLabelForceUpdate.Text = ResourcesLocalized.fw_upgrade_menucard;
			else if (radioUploadFirmware.Checked)
				statusLabelForceUpdate.Text = chkForceFirmware.Checked ? ResourcesLocalized.fw_upgrade_forced : ResourcesLocalized.fw_upgrade_not_forced;
			else
				statusLabelForceUpdate.Text = chkForceFirmware.Checked ? ResourcesLocalized.fw_upgrade_font_forced : ResourcesLocalized.fw_upgrade_font_not_forced;
		}

		/// <summary>
		/// The file name is assigned and then read back. The label, the config and the radio texts
		/// change only if ClassicFWUpdater kept the value. The config is written only when the name
		/// really differs from the stored one.
		/// </summary>
		private void SetMenucard(string file)
		{
			ClassicFWUpdater.BLYFileName = file;
			if (ClassicFWUpdater.BLYFileName == file)
			{
				lblMenucard.Text = file;
				if (config.MenuCard != file)
				{
					config.MenuCard = file;
					config.Write();
				}
				SetRadioUploadTexts();
			}
		}

		/// <summary>
		/// Updates the status label, the config and the library, then selects the matching
		/// localized entry in the combo box. Selecting an entry raises
		/// cmbCodepage_SelectedIndexChanged, which calls this method again for the same code page.
		/// </summary>
		private void SetNewCodePage(EldaTor.EldaTor.Codepages codepage)
		{
			toolStripLabelCodePage.ForeColor = SystemColors.ControlText;
			toolStripLabelCodePage.Font = new Font(toolStripLabelCodePage.Font, FontStyle.Regular);
			toolStripLabelCodePage.Text = new ResourcesSupport().CodepageToLocalizedString(codepage);
			config.CodePage = codepage.ToString();
			config.Write();

			_eldaTor.Codepage = codepage;

			if (cmbCodepage.SelectedIndex < 0 || !cmbCodepage.SelectedItem.Equals(codepage))
			{
				ResourcesSupport support = new ResourcesSupport();
				for (int i = 0; i < cmbCodepage.Items.Count; i++)
				{
					if (cmbCodepage.Items[i].Equals(support.CodepageToLocalizedString(codepage)))
					{
						cmbCodepage.SelectedIndex = i;
						break;
					}
				}
			}
			SetRadioUploadTexts();
		}

		/// <summary>
		/// The port is assigned and read back. Only a port the library kept is styled as valid and
		/// saved. Otherwise the drop-down turns red and bold, and the config keeps its old value.
		/// </summary>
		private void SetNewComPort(string comport)
		{
			_eldaTor.ComPort = comport;
			if (_eldaTor.ComPort == comport)
			{
				dropDownComPort.ForeColor = SystemColors.ControlText;
				dropDownComPort.Font = new Font(dropDownComPort.Font, FontStyle.Regular);
				dropDownComPort.Text = comport;
				config.ComPort = comport;
				config.Write();
			}
			else
			{
				dropDownComPort.ForeColor = Color.Red;
				dropDownComPort.Font = new Font(dropDownComPort.Font, FontStyle.Bold);
			}

			if (config.ShowBaudratesComboBox)
			{
				dropDownBaudRate.Visible = false;
				toolStripLabelBaudCodepage.Visible = dropDownBaudRate.Visible;
			}
			else
			{
				dropDownBaudRate.Visible = false;
				toolStripLabelBaudCodepage.Visible = false;
			}
		}

		/// <summary>
		/// The menucard radio is enabled only when a menucard file name is set, and the font radio
		/// only when a code page is selected. Each disabled radio's text says what is missing.
		/// </summary>
		private void SetRadioUploadTexts()
		{
			radioUploadMenucard.Enabled = !String.IsNullOrEmpty(ClassicFWUpdater.BLYFileName);
			if (radioUploadMenucard.Enabled)
				radioUploadMenucard.Text = ResourcesLocalized.upload + ResourcesLocalized.menucard;
			else
				radioUploadMenucard.Text = ResourcesLocalized.menucard + " " + ResourcesLocalized.notspecified;

			radioUploadFont.Enabled = cmbCodepage.SelectedIndex > -1;
			if (cmbCodepage.SelectedIndex > -1)
				radioUploadFont.Text = ResourcesLocalized.upload + ResourcesLocalized.codepage;
			else
				radioUploadFont.Text = ResourcesLocalized.codepage + " " + ResourcesLocalized.notspecified;

			SetLabelForceUpdateText();
		}

		/// <summary>
		/// The status label turns bold while connecting. eldaTor_EldaTorStateChanged sets it back
		/// to regular on Connected. A failed connect shows a message and returns false.
		/// </summary>
		private bool StartConnectingToGalvoniaNetwork()
		{
			statusLabelStatus.Font = new Font(statusLabelStatus.Font, FontStyle.Bold);
			bool connected = _eldaTor.ConnectToGalvoniaNetwork();
			if (!connected)
				System.Windows.Forms.MessageBox.Show(ResourcesLocalized.could_not_connect);
			return connected;
		}

		/// <summary>
		/// The firmware folder sits next to the executable. If the library accepts it, the firmware
		/// versions are read in the background, and default printer images are copied to the user's
		/// folder only when missing, so images loaded earlier are kept.
		/// </summary>
		private void SetupFirmwarePath()
		{
			string appBasePath = System.AppDomain.CurrentDomain.BaseDirectory;
			string folderName = "Firmwares";
			if (EldaTor.EldaTor.setFirmwarePath(Path.Combine(appBasePath, folderName)))
			{
				// The worker's completion handler sets _fwVersionsAreInitialized. Until then, the
				// device menus get false when they enable their items.
				BackgroundWorker bw = new BackgroundWorker();
				bw.DoWork += bwReadAvailableFWVersions_DoWork;
				bw.RunWorkerAsync();
				bw.RunWorkerCompleted += bwReadAvailableFWVersions_RunWorkerCompleted;

				string source = Path.Combine(appBasePath, folderName);
				string dest = Path.Combine(Support.SystemCenterInMyDocuments, "beltprinter_images");
				if (!Directory.Exists(dest))
					Directory.CreateDirectory(dest);

				// Image for Personalshow:
				EldaTor.EldaTor.printerImageA = Path.Combine(dest, "DefaultPrinterImage1.bmp");
				EldaTor.EldaTor.printerImageB = Path.Combine(dest, "DefaultPrinterImage2.bmp");

				if (!File.Exists(EldaTor.EldaTor.printerImageA))
					File.Copy(Path.Combine(source, "DefaultPrinterImage1.bmp"), EldaTor.EldaTor.printerImageA);

				if (!File.Exists(EldaTor.EldaTor.printerImageB))
					File.Copy(Path.Combine(source, "DefaultPrinterImage2.bmp"), EldaTor.EldaTor.printerImageB);

				// The ".save" paths are where LoadBeltprinterImage moves the previous image before
				// it copies a new one in.
				savePrinterImageA = EldaTor.EldaTor.printerImageA + ".save";
				savePrinterImageB = EldaTor.EldaTor.printerImageB + ".save";

				ZalmetroLog.WriteLine("EldaTor.EldaTor.printerImageA=<" + EldaTor.EldaTor.printerImageA + "> EldaTor.EldaTor.printerImageB=<" + EldaTor.EldaTor.printerImageB + "> savePrinterImageA=<" + savePrinterImageA + "> savePrinterImageB=<" + savePrinterImageB + ">");
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(ResourcesLocalized.firmwarepath_not_found);
			}
		}

		/// <summary>
		/// Runs on a worker thread. A non-null error string becomes e.Result and is shown by the
		/// completion handler on the UI thread.
		/// </summary>
		private void bwReadAvailableFWVersions_DoWork(object sender, DoWorkEventArgs e)
		{
			string error = null;
			_eldaTor.readAvailableFWVersions(ref error);
			e.Result = error;
		}
		#endregion

		#region Handling devices
		/// <summary>
		/// Adds devices the library already knows before any device events arrive. OnLoad calls
		/// this before the connection starts.
		/// </summary>
		private void SetupInitialDeviceList()
		{
			foreach (Device dev in LibManager.EldaTorInstance.getDevices())
				AddDeviceToList(dev);
		}

		/// <summary>
		/// Routers also get a RouterTypeDetermined subscription, so Columbus C300 units can be
		/// dropped once their type is known. An unknown category throws.
		/// </summary>
		private void AddDeviceToList(Device device)
		{
			ZalmetroLog.WriteLine("AddDeviceToList: ADD DEVICE " + device.Category + " " + device.Serialnumber);
			if (device.Category == Device.DeviceCategories.omrs_and_omts)
			{
				if (device.Devicetype == Device.DeviceType.ROUTER)
					((DeviceRouter)device).RouterTypeDetermined += new DeviceEventHandler(device_RouterTypeDetermined);
				lvOMRsOMTs.AddDevice(new GuiNetworkDevice((DeviceRouter)device));
			}
			else if (device.Category == Device.DeviceCategories.mobile)
			{
				lvHandhelds.AddDevice(new GuiMobileDevice((DeviceHandheld)device));
			}
			else if (device.Category == Device.DeviceCategories.ombs)
			{
				lvOMBs.AddDevice(new GuiNetworkDevice((DeviceRouter)device));
			}
			else
			{
				throw new Exception("Unknown device-category " + device.ToString());
			}

			// Only OMBs and routers/OMTs request a delayed network check. Handhelds never do.
			if (device.Category == Device.DeviceCategories.ombs ||
			    device.Category == Device.DeviceCategories.omrs_and_omts)
			{
				TriggerNetworkCheckTimer();
			}
		}

		/// <summary>
		/// The unsubscribe uses a new delegate for the same method and target, which matches the
		/// one added in AddDeviceToList. After removal, the shutdown lock is recomputed.
		/// </summary>
		private void RemoveDeviceFromList(Device device)
		{
			if (device.Category == Device.DeviceCategories.omrs_and_omts)
			{
				ZalmetroLog.WriteLine("Remove router " + device.Serialnumber + " from list");
				if (device.Devicetype == Device.DeviceType.ROUTER)
					((DeviceRouter)device).RouterTypeDetermined -= new DeviceEventHandler(device_RouterTypeDetermined);
				lvOMRsOMTs.RemoveDevice(device.Serialnumber);
			}
			else if (device.Category == Device.DeviceCategories.mobile)
			{
				ZalmetroLog.WriteLine("Remove hht " + device.Serialnumber + " from list");
				lvHandhelds.RemoveDevice(device.Serialnumber);
			}
			else if (device.Category == Device.DeviceCategories.ombs)
			{
				ZalmetroLog.WriteLine("Remove omb " + device.Serialnumber + " from list");
				lvOMBs.RemoveDevice(device.Serialnumber);
			}
			else
			{
				throw new Exception("Unknown device " + device.ToString());
			}
			PreventOrAllowShutdown(false);
		}

		/// <summary>
		/// The configured delay is in seconds. Example: 5 arms the timer for 5000 ms. A delay of 0
		/// or less turns the network check off, and nothing is remembered.
		/// </summary>
		private void TriggerNetworkCheckTimer()
		{
			if (config.NetworkConfigurationDelay > 0)
			{
				// Do not start network-check while an action is in progress.
				// take timeout, because an action could have been started without
				// informing this 
				if (!_actionInprogress && !_networkCheckInprogress)
				{
					// Arming the timer for a new delay replaces any pending one, and the pending
					// flag is cleared because the check is now scheduled.
					ZalmetroTimer.Watch(_upgradeManagerSyncTimer, config.NetworkConfigurationDelay * 1000);
					_networkCheckTimerPending = false;
				}
				else
				{
					// network-check will be triggered after action is finished.
					// This will only be set after the delayed call to this method
					// from CheckEnableDisableItems()
					_networkCheckTimerPending = true;
				}
			}
		}
		#endregion

		#region Adding and removing events
		/// <summary>
		/// A valid image must be 1 bit per pixel, at most 384 px wide and at most 255 px high.
		/// Every failing rule adds its own line. Example: a 24-bit 400x300 image yields three
		/// lines. The image is disposed in finally so the file is not left open.
		/// </summary>
		private bool CheckBeltprinterImage(string path, out string errors)
		{
			bool res = true;
			errors = String.Empty;
			StringBuilder sbResults = new StringBuilder();
			Image i = null;
			try
			{
				i = Image.FromFile(path);
				if (i.PixelFormat != PixelFormat.Format1bppIndexed)
				{
					res = false;
					sbResults.AppendLine(ResourcesLocalized.bpimage_pixelformat);
				}
				if (i.Width > 384)
				{
					res = false;
					sbResults.AppendLine(string.Format(ResourcesLocalized.bpimage_width, 384));
				}
				if (i.Height > 255)
				{
					res = false;
					sbResults.AppendLine(string.Format(ResourcesLocalized.bpimage_height, 255));
				}
			}
			catch (Exception ex)
			{
				res = false;
				sbResults.AppendLine(ex.Message);
			}
			finally
			{
				if (i != null)
					i.Dispose();
			}
			if (!res)
				errors = sbResults.ToString();
			return res;
		}

		/// <summary>
		/// Every handler is removed first, so calling this with true more than once never
		/// subscribes twice. Calling it with false only detaches, which OnClosing does before
		/// disconnecting.
		/// </summary>
		private void EldaTorEvents(bool connect)
		{
			_eldaTor.OmanDRVError -= eldaTor_OmanDRVError;
			_eldaTor.ConnectionError -= _eldaTor_ConnectionError;
			_eldaTor.DeviceAppearedEvent -= eldaTor_DeviceAppeared;
			_eldaTor.DeviceDisappearedEvent -= eldaTor_DeviceDisappeared;
			_eldaTor.EldaTorStateChanged -= eldaTor_EldaTorStateChanged;
			_eldaTor.DeviceStateChanged -= eldaTor_DeviceStateChanged;
			_eldaTor.ProgressChangedEvent -= eldaTor_ProgressChangedEvent;
			// StateAdditionalInfoChangedEvent shares the DeviceStateChanged handler, so
			// additional-info changes refresh the lists the same way.
			_eldaTor.StateAdditionalInfoChangedEvent -= eldaTor_DeviceStateChanged;
			_eldaTor.DeviceUpdatedEvent -= eldaTor_DeviceUpated;
			_eldaTor.ShutdownAllowedStateChangedEvent -= eldaTor_ShutdownAllowedStateChangedEvent;
			_eldaTor.ActionStartedByDeviceEvent -= eldaTor_ActionStartedByDeviceEvent;
			_eldaTor.sendCannotUpdateReason -= eldaTor_SendCannotUpdateReason;
			_eldaTor.NetworkInspectionChanged -= eldaTor_NetworkInspectionChanged;
			_eldaTor.Rs232CommunicationError -= eldaTor_Rs232CommunicationError;
			_eldaTor.UploadFileFailed -= eldaTor_UploadFileFailed;

			if (connect)
			{
				_eldaTor.OmanDRVError += eldaTor_OmanDRVError;
				_eldaTor.ConnectionError += _eldaTor_ConnectionError;
				_eldaTor.DeviceAppearedEvent += eldaTor_DeviceAppeared;
				_eldaTor.DeviceDisappearedEvent += eldaTor_DeviceDisappeared;
				_eldaTor.EldaTorStateChanged += eldaTor_EldaTorStateChanged;
				_eldaTor.DeviceStateChanged += eldaTor_DeviceStateChanged;
				_eldaTor.ProgressChangedEvent += eldaTor_ProgressChangedEvent;
				_eldaTor.StateAdditionalInfoChangedEvent += eldaTor_DeviceStateChanged;
				_eldaTor.DeviceUpdatedEvent += eldaTor_DeviceUpated;
				_eldaTor.ShutdownAllowedStateChangedEvent += eldaTor_ShutdownAllowedStateChangedEvent;
				_eldaTor.ActionStartedByDeviceEvent += eldaTor_ActionStartedByDeviceEvent;
				_eldaTor.sendCannotUpdateReason += eldaTor_SendCannotUpdateReason;
				_eldaTor.NetworkInspectionChanged += eldaTor_NetworkInspectionChanged;
				_eldaTor.Rs232CommunicationError += eldaTor_Rs232CommunicationError;
				_eldaTor.UploadFileFailed += eldaTor_UploadFileFailed;
			}
		}
		#endregion

		#region Enabling / Disabling
		/// <summary>
		/// Lays out the beltprinter tab, the third tab page added, and then reloads both images.
		/// The panels are hidden while they are resized and validated and shown again at the end.
		/// </summary>
		private void DoBeltprinterImages()
		{
			panelBeltprinterImageA.Left = 0;
			panelBeltprinterImageA.Visible = false;
			panelBeltprinterImageB.Visible = false;
			// Get usable tab area
			Size sc = this.tabOmanGui.TabPages[2].ClientSize;
			// Resize below the "Load"-button
			sc.Height -= btnLoadBeltprinterImageA.Bottom;
			panelBeltprinterImageA.Height = sc.Height;
			panelBeltprinterImageB.Height = sc.Height;
			// Resize left...
			panelBeltprinterImageA.Left = 0;
			// The usable width is split in half, and each Load button is centered over its panel.
			// Example: width 800 and a 100 px button give panel B at 400, button A at 150 and
			// button B at 550.
			panelBeltprinterImageA.Width = sc.Width / 2;
			panelBeltprinterImageB.Left = panelBeltprinterImageA.Right;
			panelBeltprinterImageB.Width = panelBeltprinterImageA.Width;
			btnLoadBeltprinterImageA.Left = (panelBeltprinterImageA.Width - btnLoadBeltprinterImageA.Width) / 2;
			btnLoadBeltprinterImageB.Left = btnLoadBeltprinterImageA.Left + panelBeltprinterImageA.Right;

			string error;
			// An invalid image is not loaded. The label shows the path and the collected rule
			// failures instead.
			if (CheckBeltprinterImage(EldaTor.EldaTor.printerImageA, out error))
				SetBeltprinterImage(panelBeltprinterImageA, lblBeltprinterImageA, EldaTor.EldaTor.printerImageA);
			else
			{
				lblBeltprinterImageA.Visible = true;
				lblBeltprinterImageA.Text = string.Format(ResourcesLocalized.bpimage_not_valid, EldaTor.EldaTor.printerImageA) +
				                            Environment.NewLine + error;
			}
			if (CheckBeltprinterImage(EldaTor.EldaTor.printerImageB, out error))
				SetBeltprinterImage(panelBeltprinterImageB, lblBeltprinterImageB, EldaTor.EldaTor.printerImageB);
			else
			{
				lblBeltprinterImageB.Visible = true;
				lblBeltprinterImageB.Text = string.Format(ResourcesLocalized.bpimage_not_valid, EldaTor.EldaTor.printerImageB) +
				                            Environment.NewLine + error;
			}
			panelBeltprinterImageA.Visible = true;
			panelBeltprinterImageB.Visible = true;
		}

		/// <summary>
		/// Both drop-downs follow the same flag. PreventOrAllowShutdown also sets them.
		/// </summary>
		private void EnableStatusDropDowns(bool enable)
		{
			this.dropDownBaudRate.Enabled = enable;
			this.dropDownComPort.Enabled = enable;
		}

		/// <summary>
		/// The chosen file must not be the current image or its backup, because both are deleted or
		/// moved below. The previous backup is deleted, the current image is moved to the backup
		/// path, and the new file is copied in and displayed.
		/// </summary>
		private void LoadBeltprinterImage(Panel panel, Label lblImage, string destImage, string saveImage, string imageName)
		{
			DialogResult dr = ofd.ShowDialog();

			if (dr == DialogResult.OK)
			{
				if (ofd.FileName == saveImage || ofd.FileName == destImage)
				{
					System.Windows.Forms.MessageBox.Show(String.Format(ResourcesLocalized.OmanGui_beltprinterpath, 
					                                                    imageName));
				}
				else
				{
					string error;
					// The same size and pixel-format rules as at startup are checked before
					// anything on disk changes. An invalid file leaves both images untouched.
					if (!CheckBeltprinterImage(ofd.FileName, out error))
					{
						System.Windows.Forms.MessageBox.Show(string.Format(ResourcesLocalized.bpimage_not_valid, ofd.FileName) +
						                                     Environment.NewLine + error);
					}
					else
					{
						if (File.Exists(saveImage))
						{
							ZalmetroLog.WriteLine("Delete <" + saveImage + ">");
							File.Delete(saveImage);
						}
						if (File.Exists(destImage))
						{
							ZalmetroLog.WriteLine("Copy <" + destImage + ">, <" + saveImage + ">");
							File.Move(destImage, saveImage);
						}
						ZalmetroLog.WriteLine("Copy <" + ofd.FileName + ">, <" + destImage + ">");
						File.Copy(ofd.FileName, destImage);
						SetBeltprinterImage(panel, lblImage, destImage);
					}
				}
			}
		}
		#endregion

		#region Form event handlers

		/// <summary>
		/// Each activation clears _initialization, so driver errors after the first activation are
		/// shown as plain errors. Startup warnings are copied and cleared before they are shown, so
		/// they appear only once.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			_initialization = false;
			if (_startup_error_messages.Length > 0)
			{
				string sMsg = _startup_error_messages;

				_startup_error_messages = "";
				System.Windows.Forms.MessageBox.Show(sMsg, ResourcesLocalized.warning, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		/// <summary>
		/// ControlBox is false while PreventOrAllowShutdown forbids shutdown, so closing is
		/// cancelled then.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (!this.ControlBox)
			{
				e.Cancel = true;
			}
			else
			{
				try
				{
					ZalmetroLog.WriteLine("OMSC IS CLOSING");
					// Events are detached before the disconnect, so no handler touches the form
					// while it shuts down.
					EldaTorEvents(false);
					ZalmetroLog.WriteLine("no more events from EldaTor");
					this.Cursor = Cursors.WaitCursor;

					_eldaTor.disconnectFromOmanNetwork(true);

					// A minimized window keeps the previously saved geometry. Bounds are saved
					// only in the Normal state, so a maximized window keeps its restore size.
					if (this.WindowState != FormWindowState.Minimized)
					{
						ZalmetroLog.WriteLine("Save main-form-properties");
						config.Maximized = this.WindowState == FormWindowState.Maximized;
						if (this.WindowState == FormWindowState.Normal)
							config.FormBounds = this.Bounds;
					}
					config.SplitterDistance1 = split1.SplitterDistance;
					config.SplitterDistance2 = split2.SplitterDistance;

					config.Write();
				}
				catch (Exception ex)
				{
					this.Cursor = Cursors.Default;
					ZalmetroLog.WriteLine(ex.ToString());
					System.Windows.Forms.MessageBox.Show(ex.Message);
				}
				finally
				{
					// base.OnClosing runs even when saving failed, so other closing handlers still
					// run.
					ZalmetroLog.WriteLine("Go on closing");
					this.Cursor = Cursors.Default;
					base.OnClosing(e);
					ZalmetroLog.WriteLine("END OnCLosing");
				}

				// Close external tools
				foreach (ToolStripMenuItem mnuItem in this.mnuTools.DropDownItems)
				{
					Process childProcess = mnuItem.Tag as Process;
					if (childProcess != null && !childProcess.HasExited)
					{
						try
						{
							childProcess.CloseMainWindow();
						}
						catch (Exception ex)
						{
							ZalmetroLog.WriteLine("Trying to close process " + mnuItem.Text + ": " + ex.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Each step runs only while no driver error has set _breakDown. The order matters: code
		/// pages are listed before the saved one is selected, and the firmware path is set before
		/// devices are listed.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			InitForm();

			if (!_breakDown)
				InitEldaTor();
			if (!_breakDown)
				AddCodepages();
			if (!_breakDown)
				CheckCodePageSettings();
			if (!_breakDown)
				AddCOMPorts();
			if (!_breakDown)
				AddBaudRates();
			if (!_breakDown)
				Rangelog.notifyDordaDexStartup();
			if (!_breakDown)
				SetupFirmwarePath();	// Also starts reading the available firmware versions
			if (!_breakDown)
				SetupInitialDeviceList();
			if (!_breakDown)
				CheckCOMPorts();
			if (!_breakDown)
				SetHostNameAndPort();
			if (!_breakDown)
				CheckBaudRates();
			if (!_breakDown)
				SetMenucard(config.MenuCard);

			// A driver error during loading ends the whole application, not only this form.
			if (_breakDown)
			{
				Close();
				Application.Exit();
			}
		}

		int oldWidth = 0;
		int oldHeight = 0;
		/// <summary>
		/// Relaying out only on a real size change avoids reloading both images on resize events
		/// that do not change the size.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (this.Width != oldWidth || this.Height != oldHeight)
				DoBeltprinterImages();

			oldWidth = this.Width;
			oldHeight = this.Height;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// Connect to Network after main form is visible!
			if (!StartConnectingToGalvoniaNetwork())
				this.Close();
		}

		/// <summary>
		/// Opens a fresh dialog for .bly files. The choice goes through SetMenucard, which keeps it
		/// only if ClassicFWUpdater accepts it.
		/// </summary>
		private void btnBrowseMenucard_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Galvonia Menucards (*.bly)|*.bly";
			if (dialog.ShowDialog() == DialogResult.OK)
				SetMenucard(dialog.FileName);
		}

		private void btnLoadBeltprinterImageA_Click(object sender, EventArgs e)
		{
			LoadBeltprinterImage(panelBeltprinterImageA, lblBeltprinterImageA, EldaTor.EldaTor.printerImageA, savePrinterImageA,
			                     ResourcesLocalized.OmanGui_imageA);
		}

		private void btnLoadBeltprinterImageB_Click(object sender, EventArgs e)
		{
			LoadBeltprinterImage(panelBeltprinterImageB, lblBeltprinterImageB, EldaTor.EldaTor.printerImageB, savePrinterImageB,
			                     ResourcesLocalized.OmanGui_imageB);
		}

		/// <summary>
		/// Runs on the UI thread. The flag is set even when reading failed, and the error text is
		/// then shown.
		/// </summary>
		void bwReadAvailableFWVersions_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			_fwVersionsAreInitialized = true;

			if (e.Result != null)
				System.Windows.Forms.MessageBox.Show(e.Result.ToString());
		}

		/// <summary>
		/// Process.Exited is raised on a worker thread, so the call is queued to the UI thread. The
		/// item owning the process gets its Tag cleared and is enabled again.
		/// </summary>
		private void childProcess_Exited(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(childProcess_Exited), new object[] { sender, e });
			}
			else
			{
				foreach (ToolStripMenuItem mnuItem in this.mnuTools.DropDownItems)
				{
					if (sender.Equals(mnuItem.Tag))
					{
						mnuItem.Tag = null;
						mnuItem.Enabled = true;

						// The rescue tool needs the serial port, and starting it disconnected this
						// program. So its exit triggers a reconnect.
						if (mnuItem.Equals(mnuToolsOmanRescue))
							StartConnectingToGalvoniaNetwork();
						break;
					}
				}
			}
		}

		private void chkExtendedRangeCheck_CheckedChanged(object sender, EventArgs e)
		{
			ZalmetroLog.WriteLine("xxx extended range check changed: " + chkExtendedRangeCheck.Checked);
			LibManager.EldaTorInstance.DoExtendedRangeCheck = chkExtendedRangeCheck.Checked;
		}

		/// <summary>
		/// Sets the library's force mode and updates the status text to match.
		/// </summary>
		private void chkForceFirmware_CheckedChanged(object sender, EventArgs e)
		{
			LibManager.EldaTorInstance.FirmwareUpdateForceMode = chkForceFirmware.Checked;
			SetLabelForceUpdateText();
		}

		/// <summary>
		/// Maps the localized combo text back to a code page. SetRadioUploadTexts then runs even
		/// when nothing is selected, so the font radio is disabled.
		/// </summary>
		private void cmbCodepage_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cmbCodepage.SelectedIndex > -1)
				SetNewCodePage(new ResourcesSupport().StringToCodepage(cmbCodepage.SelectedItem.ToString()));
			SetRadioUploadTexts();
		}

		/// <summary>
		/// Example: an item text ending in "57600" splits on spaces and parses the last token to
		/// 57600. The rate is saved, applied and used for a reconnect. A parse failure shows
		/// baudrate_error.
		/// </summary>
		private void dropDownBaudRate_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			string[] ss = (e.ClickedItem.Text).Split(' ');
			try
			{
				int baudrate = Int32.Parse(ss[ss.Length - 1]);
				SetNewBaudRate(baudrate);
				StartConnectingToGalvoniaNetwork();
			}
			catch (Exception)
			{
				System.Windows.Forms.MessageBox.Show(ResourcesLocalized.baudrate_error);
			}
		}

		/// <summary>
		/// _breakDown is cleared so that only a driver error raised during this connect attempt is
		/// seen below. It is set only if the error handler runs on this thread during
		/// StartConnectingToGalvoniaNetwork.
		/// </summary>
		private void dropDownComPort_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			_breakDown = false;

			SetNewComPort(e.ClickedItem.Text);
			// This may disable baudrates combobox:
			StartConnectingToGalvoniaNetwork();

			if (_breakDown)
			{
				ZalmetroLog.WriteLine("COM-port " + dropDownComPort.Text + " was not accepted");
				dropDownComPort.Text = ResourcesLocalized.COM_Port;
				dropDownComPort.ForeColor = Color.Red;
				dropDownComPort.Font = new Font(dropDownComPort.Font, FontStyle.Bold);
			}
		}

		/// <summary>
		/// Wired to all three radios. Each check change maps the checked radio to
		/// ClassicFWUpdater.UploadEntity and updates the status text.
		/// </summary>
		private void radioUpload_CheckedChanged(object sender, EventArgs e)
		{
			if (this.radioUploadFirmware.Checked)
				ClassicFWUpdater.UploadEntity = ClassicFWUpdater.UploadEntities.Firmware;
			else if (this.radioUploadFont.Checked)
				ClassicFWUpdater.UploadEntity = ClassicFWUpdater.UploadEntities.Codepage;
			else if (this.radioUploadMenucard.Checked)
				ClassicFWUpdater.UploadEntity = ClassicFWUpdater.UploadEntities.Menucard;

			SetLabelForceUpdateText();
		}

		/// <summary>
		/// Selecting the beltprinter tab relays out and reloads the images. Selecting the options
		/// tab refreshes the radio texts, in case the menucard or code page changed.
		/// </summary>
		private void tabOmanGui_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (tabOmanGui.SelectedTab.Equals(this.tpBeltprinterImages) && this.lblBeltprinterImageA.Image == null)
				DoBeltprinterImages();
			else if (tabOmanGui.SelectedTab.Equals(this.tpOptions))
				SetRadioUploadTexts();
		}

		/// <summary>
		/// Contents opens the help file next to the executable. About shows a modal dialog.
		/// </summary>
		private void mnuHelp_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem.Equals(mnuHelpContents))
			{
				Help.ShowHelp(this, Path.Combine(Application.StartupPath, "OnlineHelpSystemCenter.chm"));
			}
			else if (e.ClickedItem.Equals(mnuHelpAbout))
			{
				AboutDialog dlg = new AboutDialog();
				DialogResult res = dlg.ShowDialog(this);
			}
		}

		private void mnuFileOpenLogFolder_Click(object sender, EventArgs e)
		{
			Process.Start("explorer.exe", Support.SystemCenterInMyDocuments);
		}

		private void mnuFileExit_Click(object sender, EventArgs e)
		{
			ZalmetroLog.WriteLine("Exit Menu clicked");
			this.Close();
		}

		private void mnuFirmware_Click(object sender, EventArgs e)
		{
			AvailableFirmware frmFirmwares = new AvailableFirmware();
			frmFirmwares.ShowDialog();
		}

		/// <summary>
		/// The drop-down is hidden first, so a dialog opened by the action does not sit behind an
		/// open menu. Each item goes to the matching method on the handheld list.
		/// </summary>
		private void mnuMobileDevices_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			e.ClickedItem.Owner.Hide();

			if (e.ClickedItem.Equals(mnuMobileAbortDownloadLogfiles))
				lvHandhelds.AbortDownloadLogfiles();
			else if (e.ClickedItem.Equals(mnuMobileAbortUpgradingFirmware))
				lvHandhelds.AbortUpgradingFirmware();
			else if (e.ClickedItem.Equals(mnuMobileRequestLogfiles))
				lvHandhelds.RequestLogFiles(true);
			else if (e.ClickedItem.Equals(mnuMobileRequestSetup))
				lvHandhelds.RequestSetup();
			else if (e.ClickedItem.Equals(mnuMobileRequestStatus))
				lvHandhelds.RequestStatus();
			else if (e.ClickedItem.Equals(mnuMobileUpdateBeltprinterImages))
				lvHandhelds.UpdateBeltprinterImages();
			else if (e.ClickedItem.Equals(mnuMobileUpgradeFirmware))
				lvHandhelds.UpgradeFirmware();
			else if (e.ClickedItem.Equals(mnuMobileExportMenucard))
				lvHandhelds.ExportMenucard();
		}

		/// <summary>
		/// The handheld list decides which items are enabled from its selection and whether
		/// firmware versions have been read. The null fills an item slot this menu does not have.
		/// </summary>
		private void mnuMobileDevices_DropDownOpening(object sender, EventArgs e)
		{
			lvHandhelds.EnableDisableMenuItems(_fwVersionsAreInitialized,
			                                   mnuMobileRequestLogfiles, mnuMobileAbortDownloadLogfiles,
			                                   mnuMobileUpgradeFirmware, mnuMobileAbortUpgradingFirmware,
			                                   mnuMobileRequestStatus, mnuMobileRequestSetup, mnuMobileUpdateBeltprinterImages,
			                                   null, mnuMobileExportMenucard);
		}

		private void mnuOMB_DropDownOpening(object sender, EventArgs e)
		{
			lvOMBs.EnableDisableMenuItems(_fwVersionsAreInitialized,
			                              mnuOMBCabletest, mnuOMBNetworkupdate, mnuOMBUpgradeFirmware,
			                              mnuOMBChangeChannel, mnuOMBOptions, null);
		}

		private void mnuOMRAndOMT_DropDownOpening(object sender, EventArgs e)
		{
			lvOMRsOMTs.EnableDisableMenuItems(_fwVersionsAreInitialized,
			                                  mnuOMRAndOMTNetworkupdate, mnuOMRAndOMTUpgradeFirmware, null, null,
			                                  mnuAutoConfiguration);
		}

		/// <summary>
		/// Network update and OMB firmware upgrades go through the upgrade manager. Cable test,
		/// channel and options go to the OMB list itself.
		/// </summary>
		private void mnuOMB_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			mnuOMB.HideDropDown();

			if (e.ClickedItem.Equals(mnuOMBCabletest))
				lvOMBs.Cabletest();
			else if (e.ClickedItem.Equals(mnuOMBNetworkupdate))
				_upgradeManager.NetworkUpdate();
			else if (e.ClickedItem.Equals(mnuOMBUpgradeFirmware))
				_upgradeManager.UpgradeOmbs();
			else if (e.ClickedItem.Equals(mnuOMBChangeChannel))
				lvOMBs.ChangeChannel();
			else if (e.ClickedItem.Equals(mnuOMBOptions))
				lvOMBs.EditOptions();
		}

		private void mnuOMRAndOMT_DropDownItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem.Equals(mnuOMRAndOMTNetworkupdate))
				_upgradeManager.NetworkUpdate();
			else if (e.ClickedItem.Equals(mnuOMRAndOMTUpgradeFirmware))
				_upgradeManager.UpgradeRouters();
		}

		/// <summary>
		/// External tools start from the executable's folder without the shell. HHT setup runs in
		/// this program and returns early.
		/// </summary>
		private void mnuTools_DropDownItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo();
			string toolName = string.Empty;
			string toolNameDescription = string.Empty;

			if (e.ClickedItem.Equals(mnuToolsOmanRescue))
			{
				// Disconnect to free comport, OMAN Rescue will assert connection itself again
				toolName = "omanRescue.exe";
				toolNameDescription = "Oman Rescue";
				// The disconnect happens before the start, so the serial port is free for the
				// rescue tool.
				LibManager.EldaTorInstance.disconnectFromOmanNetwork(false);
			}
			else if (e.ClickedItem.Equals(mnuToolsChannelOptimizer))
			{
				toolName = "ChannelOptimizer.exe";
				toolNameDescription = "Channel Optimizer";
			}
			else if (e.ClickedItem.Equals(mnuToolsCableUpdateClassicHHT))
			{
				toolName = "CableUpdateTool.exe";
				toolNameDescription = "Cable Update Tool for Classic Line HHTs";
			}
			else if (e.ClickedItem.Equals(mnuToolsRangelogAnalyzer))
			{
				toolName = "RangelogAnalyzer.exe";
				toolNameDescription = "Rangelog Analyzer";
			}
			else if (e.ClickedItem.Equals(mnuToolsHHTSetup))
			{
				lvHandhelds.RequestSetup();
				return;
			}

			try
			{
				startInfo.FileName = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), toolName);
				startInfo.UseShellExecute = false;
				Process childProcess = Process.Start(startInfo);
				// Exited is subscribed before raising events is turned on. The item then stays
				// disabled until childProcess_Exited clears its Tag.
				childProcess.Exited += new EventHandler(childProcess_Exited);
				childProcess.EnableRaisingEvents = true;
				e.ClickedItem.Tag = childProcess;
				e.ClickedItem.Enabled = false;
			}
			catch (Exception)
			{
				// If the rescue tool cannot start, the connection dropped above is restored.
				if (e.ClickedItem.Equals(mnuToolsOmanRescue))
					this.StartConnectingToGalvoniaNetwork();
				ZalmetroLog.WriteLine("Could not start " + toolNameDescription + ": <" + startInfo.FileName + ">");
				System.Windows.Forms.MessageBox.Show("Sorry, could not start the " + toolNameDescription + "!");
			}
		}

		/// <summary>
		/// Only a confirmed dialog changes the host and port. SetHostNameAndPort then checks the
		/// port, and a reconnect uses the new values.
		/// </summary>
		private void tssbHostPort_Click(object sender, EventArgs e)
		{
			ChangeHostPort dlg = new ChangeHostPort(config.Hostname, config.HostPort);

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				config.HostPort = dlg.NewHostPort;
				config.Hostname = dlg.NewHostName;
				SetHostNameAndPort();
				StartConnectingToGalvoniaNetwork();
			}
		}
		#endregion

		#region Events from EldaTor

		private delegate void deviceFunctionDelegate(Device device);

		/// <summary>
		/// Raised by a router once its type is known. Columbus C300 routers are removed from the
		/// list. All other routers refresh the view so the type shows.
		/// </summary>
		void device_RouterTypeDetermined(object sender, DeviceEventArgs e)
		{
			if (InvokeRequired)
			{
				DeviceEventHandler function = new DeviceEventHandler(device_RouterTypeDetermined);
				this.BeginInvoke(function, new object[] { sender, e });
			}
			else
			{
				DeviceRouter router = e.device as DeviceRouter;
				if (router != null)
				{
					// Remove Columbus-300's immediately
					if (router.IsColumbus && router.ColumbusType == EldaTor.Columbus.ColumbusType.C300)
						lvOMRsOMTs.RemoveDevice(router.Serialnumber);
					else
					{
						ZalmetroLog.WriteLine("router " + router.Serialnumber + " iscolumbus=" + router.IsColumbus);
						lvOMRsOMTs.RefreshView();
					}
				}
			}
		}

		private void _eldaTor_ConnectionError(object sender, ConnectionErrorEventArgs e)
		{
			if (InvokeRequired)
			{
				this.BeginInvoke(new ConnectionErrorEventHandler(_eldaTor_ConnectionError),
				                 new object[] { sender, e });
			}
			else
			{
				// The queued call can run after the form was disposed, so it returns early then.
				// The same check appears in the other handlers.
				if (this.IsDisposed)
					return;
				ZalmetroLog.WriteLine("ERROR=" + e.Error);
				System.Windows.Forms.MessageBox.Show(e.Error, ResourcesLocalized.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void eldaTor_OmanDRVError(object sender, OmanDRVErrorEventArgs e)
		{
			if (InvokeRequired)
			{
				this.BeginInvoke(new EventHandler<OmanDRVErrorEventArgs>(eldaTor_OmanDRVError), new object[] { sender, e });
			}
			else
			{
				if (this.IsDisposed)
					return;
				ZalmetroLog.WriteLine("ERROR=" + e.Message + " omanDrvError=" + omanDrvError);
				// The first error is always shown. After the first activation every error is
				// shown. During initialization, errors after the first are only logged. Each shown
				// error sets _breakDown.
				if (!omanDrvError || !_initialization)
				{
					omanDrvError = true;
					string sMsg = String.Empty;
					_breakDown = true;
					bool bRemoveBaudRate = false;
					string sMsgCaption = ResourcesLocalized.OmanGui_06;
					switch (e.ErrorType)
					{
						case OmanDRVErrorEventArgs.OmanDRVErrorType.General:
							sMsg = e.Message;
							sMsgCaption = ResourcesLocalized.OmanGui_13;
							break;
						case OmanDRVErrorEventArgs.OmanDRVErrorType.COMPort:
							bRemoveBaudRate = true;
							sMsg = String.Format(ResourcesLocalized.OmanGui_02, _eldaTor.ComPort) + Environment.NewLine + Environment.NewLine + ResourcesLocalized.OmanGui_08 +
							       (_initialization ? Environment.NewLine + Environment.NewLine + ResourcesLocalized.OmanGui_09 : string.Empty);
							break;
						case OmanDRVErrorEventArgs.OmanDRVErrorType.UPDPort:
							sMsg = string.Format(ResourcesLocalized.OmanGui_01, e.Port) + Environment.NewLine + Environment.NewLine +
							       ResourcesLocalized.OmanGui_08;
							break;
					}

					// During initialization, a COM-port error asks a question, with No as the
					// default. Yes clears the saved port so the next start begins without one.
					// Every other case shows an error box.
					if (bRemoveBaudRate && _initialization)
					{
						if (System.Windows.Forms.MessageBox.Show(sMsg, sMsgCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
						{
							dropDownComPort.ForeColor = Color.Red;
							dropDownComPort.Font = new Font(dropDownComPort.Font, FontStyle.Bold);
							dropDownComPort.Text = ResourcesLocalized.COM_Port;
							config.ComPort = string.Empty;
							config.Write();
						}
					}
					else
						System.Windows.Forms.MessageBox.Show(sMsg, sMsgCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// The stack trace is logged on the raising thread for handhelds, before the call is queued
		/// to the UI thread.
		/// </summary>
		private void eldaTor_ActionStartedByDeviceEvent(object sender, ActionStartedByDeviceEventArgs e)
		{
			if (InvokeRequired)
			{
				ZalmetroLog.WriteLine("eldaTor_ActionStartedByDeviceEvent: " + e.Device.Serialnumber + " rangecheck=" + e.RangeCheck + " started=" + e.Started +
				                  (e.Device.Category == Device.DeviceCategories.mobile ? "\nStack-Trace:" + ZalmetroLog.GetStackTrace() : String.Empty));
				ActionStartedByDeviceEventHandler handler = new ActionStartedByDeviceEventHandler(eldaTor_ActionStartedByDeviceEvent);
				BeginInvoke(handler, new object[] { sender, e });
			}
			else
			{
				if (this.IsDisposed)
					return;
				// Range checks and other actions have separate start and stop methods on the
				// handheld list. Either way, a start disables the network options and a stop may
				// enable them again.
				if (e.RangeCheck)
				{
					if (e.Started)
						lvHandhelds.StartRangeCheck(e.Device);
					else
						lvHandhelds.StopRangeCheck(e.Device);
				}
				else
				{
					if (e.Started)
						lvHandhelds.StartProgress((Device)e.Device);
					else
						lvHandhelds.StopProgress((Device)e.Device);
				}
				CheckEnableDisableItems(!e.Started);
			}
		}

		/// <summary>
		/// Only the four listed states change the status label. NULLCOMPORT means no serial port is
		/// used, so the label shows that incoming TCP connections are awaited.
		/// </summary>
		private void eldaTor_EldaTorStateChanged(object sender, EldaTorStateChangedEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EldaTor.EldaTor.EldaTorStateChangedEventHandler(eldaTor_EldaTorStateChanged), new object[] { sender, e });
			}
			else
			{
				if (this.IsDisposed)
					return;
				switch (e.State)
				{
					case EldaTorState.Connected:
						statusLabelStatus.Font = new Font(statusLabelStatus.Font, FontStyle.Regular);
						statusLabelStatus.Text = ResourcesLocalized.connected;
						break;
					case EldaTorState.ResetNetwork:
						statusLabelStatus.Text = ResourcesLocalized.reset_network;
						break;
					case EldaTorState.StartConnecting:
						if (((EldaTor.EldaTor)sender).ComPort == EldaTor.EldaTor.NULLCOMPORT)
						{
							statusLabelStatus.Font = new Font(statusLabelStatus.Font, FontStyle.Regular);
							statusLabelStatus.Text = ResourcesLocalized.waiting_for_incoming_tcp_connections;
						}
						else
							statusLabelStatus.Text = ResourcesLocalized.connecting;
						break;
					case EldaTorState.TryBaudrate:
						statusLabelStatus.Text = ResourcesLocalized.try_baudrate + " " + e.Baudrate;
						break;
				}
			}
		}

		private void eldaTor_DeviceAppeared(object sender, DeviceEventArgs deviceEventArgs)
		{
			if (InvokeRequired)
			{
				DeviceEventHandler function = new DeviceEventHandler(eldaTor_DeviceAppeared);
				this.BeginInvoke(function, new object[] { sender, deviceEventArgs });
			}
			else
			{
				if (this.IsDisposed)
					return;

				// LEO handhelds are not added to the lists here.
				if (deviceEventArgs.device.Devicetype == EldaTor.Device.DeviceType.LEO)
					// Display Leo-Handhelds later
					return;
				// CAESAR and HERMES handhelds get the caption, the status label and their status
				// text right away, so they show something as soon as they appear.
				if (deviceEventArgs.device.Devicetype == EldaTor.Device.DeviceType.CAESAR ||
				    deviceEventArgs.device.Devicetype == EldaTor.Device.DeviceType.HERMES)
				{
					LibManager.EldaTorInstance.sendMessage2SolDevice(deviceEventArgs.device.Serialnumber,
					                                                 new[] { Connector.MessageReceiver.Caption, Connector.MessageReceiver.StatusFix, Connector.MessageReceiver.StatusValue },
					                                                 ResourcesLocalized.handheld_caption,
					                                                 ResourcesLocalized.status_text, GuiDevice.GetStatusAsText(deviceEventArgs.device));
				}

				Device device = deviceEventArgs.device;
				ZalmetroLog.WriteLine("Device Appeared: " + deviceEventArgs.device.Devicetype + " " + deviceEventArgs.device.Serialnumber);
				AddDeviceToList(device);
				// Adding a device can change the network status of others. The upgrade manager
				// returns the devices whose status changed, and each one is refreshed.
				IList<Device> changed = _upgradeManager.CheckNetworkStatus();
				RefreshView(changed);
			}
		}

		private void eldaTor_DeviceDisappeared(object sender, DeviceEventArgs deviceEventArgs)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DeviceEventHandler(eldaTor_DeviceDisappeared), new object[] { sender, deviceEventArgs });
			}
			else
			{
				if (this.IsDisposed)
					return;

				// The network status is computed before the device leaves the list. Afterwards the
				// options are enabled again if all devices are normal or have communication
				// errors.
				IList<Device> changed = _upgradeManager.CheckNetworkStatus();
				RefreshView(changed);

				ZalmetroLog.WriteLine("Device " + deviceEventArgs.device.Serialnumber + " disappeared");
				RemoveDeviceFromList(deviceEventArgs.device);
				CheckEnableDisableItems(true);
			}
		}

		void eldaTor_DeviceUpated(object sender, DeviceEventArgs deviceEventArgs)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DeviceEventHandler(eldaTor_DeviceUpated), new object[] { sender, deviceEventArgs });
			}
			else
			{
				if (this.IsDisposed)
					return;

				// A null device means a general update, so all three lists are redrawn.
				if (deviceEventArgs.device == null)
				{
					ZalmetroLog.WriteLine("Received a DeviceUpdated-Event with device=null");
					lvHandhelds.RefreshView();
					lvOMBs.RefreshView();
					lvOMRsOMTs.RefreshView();
				}
				else
				{
					// This includes a "RefreshView(deviceEventArgs.device)"!
					eldaTor_DeviceStateChanged(sender, deviceEventArgs);

					// Stop progress after the device is updated. EldaTor does not inform
					// DordaDex about all finished actions, for example, when sending an update-request
					// to a device, that already installed the current firmware-version
					StopProgress(deviceEventArgs.device);
				}
			}
		}

		/// <summary>
		/// Routes to the list for the device's category. Any category other than the three known
		/// ones throws.
		/// </summary>
		internal void StopProgress(Device device)
		{
			switch (device.Category)
			{
				case Device.DeviceCategories.mobile:
					lvHandhelds.StopProgress(device);
					break;
				case Device.DeviceCategories.ombs:
					lvOMBs.StopProgress(device);
					break;
				case Device.DeviceCategories.omrs_and_omts:
					lvOMRsOMTs.StopProgress(device);
					break;
				default:
					throw new Exception("Unknown device category: <" + device.Category + ">!");
			}
		}

		/// <summary>
		/// Stops the progress display on all three lists at once.
		/// </summary>
		internal void StopProgress()
		{
			lvHandhelds.StopProgress();
			lvOMBs.StopProgress();
			lvOMRsOMTs.StopProgress();
		}

		/// <summary>
		/// Only the three listed reasons show a message. Any other reason is ignored.
		/// </summary>
		private void eldaTor_SendCannotUpdateReason(object sender, CannotUpdateEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new CannotUpdateEventHandler(eldaTor_SendCannotUpdateReason), new object[] { sender, e });
			}
			else
			{
				switch (e.Reason)
				{
					case CannotUpdateReason.FWTooOld:
						System.Windows.Forms.MessageBox.Show(string.Format(ResourcesLocalized.need_force_update, e.Device.Serialnumber) + Environment.NewLine + ResourcesLocalized.need_force_update2);
						break;
					case CannotUpdateReason.Leo2NoMenucard:
						System.Windows.Forms.MessageBox.Show(ResourcesLocalized.leo2_no_menucard);
						break;
					case CannotUpdateReason.FWFileNotFound:
						System.Windows.Forms.MessageBox.Show(string.Format(ResourcesLocalized.fwfile_notfound, e.Device.SerialnumberAsText) + (e.Exception != null ? Environment.NewLine + e.Exception.Message : ""));
						break;
				}
			}
		}

		/// <summary>
		/// Only queues itself to the UI thread. On the UI thread it does nothing further.
		/// </summary>
		private void eldaTor_NetworkInspectionChanged(object sender, bool networkInspectionOn)
		{
			if (InvokeRequired)
				BeginInvoke(new EldaTor.EldaTor.NetworkInspectionChangedEvent(eldaTor_NetworkInspectionChanged),
				            new object[] { sender, networkInspectionOn });
		}

		/// <summary>
		/// Refreshes progress only in the list matching the device's category.
		/// </summary>
		private void eldaTor_ProgressChangedEvent(object sender, DeviceEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DeviceEventHandler(eldaTor_ProgressChangedEvent), new object[] { sender, e });
			}
			else
			{
				if (this.IsDisposed)
					return;
				if (e.device.Category == Device.DeviceCategories.mobile)
					lvHandhelds.RefreshProgress(e.device);
				if (e.device.Category == Device.DeviceCategories.ombs)
					lvOMBs.RefreshProgress(e.device);
				if (e.device.Category == Device.DeviceCategories.omrs_and_omts)
					lvOMRsOMTs.RefreshProgress(e.device);
			}
		}

		/// <summary>
		/// The open communication-error dialog, or null. It lets the handler show only one dialog
		/// and close it when the device recovers.
		/// </summary>
		DialogRS232CommunicationError dlgRs232Error = null;

		private void eldaTor_Rs232CommunicationError(object sender, DeviceEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DeviceEventHandler(eldaTor_Rs232CommunicationError), new object[] { sender, e });
			}
			else
			{
				ZalmetroLog.WriteLine("dlgRs232Error=" + (this.dlgRs232Error == null ? "null" : "created") +
				                  " device-status=" + e.device.Status);

				// While the dialog is open, ShowDialog keeps the message loop running, so later
				// queued calls for this event reach the else branch below.
				if (dlgRs232Error == null)   // Do this only once!!
				{
					ZalmetroLog.WriteLine("e.device.Status=" + e.device.Status);
					if (e.device.Status == Device.Stati.communication_error)
					{
						ZalmetroLog.WriteLine("Show dialog Rs232");
						dlgRs232Error = new DialogRS232CommunicationError(e.device);
						// Abort closes the form. Retry or Yes reconnects. Any other result resets
						// the router's check-alive counter and continues.
						switch (dlgRs232Error.ShowDialog(this))
						{
							case DialogResult.Abort:
								ZalmetroLog.WriteLine("Abort");
								this.Close();
								break;
							case DialogResult.Retry:
							case DialogResult.Yes:
								StartConnectingToGalvoniaNetwork();
								break;
							default:
								// CANCEL, No, ...
								ZalmetroLog.WriteLine("Do nothing");
								((DeviceRouter)e.device).ResetCheckAliveCounter();
								break;		// Reset AlivaCounter and do nothing
						}
						// Cleared after the dialog ends, so a later communication error can open
						// it again.
						dlgRs232Error = null;
					}
				}
				else
				{
					// When the device is normal again while the dialog is open, the dialog is
					// closed, which ends its ShowDialog call above and enables the window again.
					if (e.device.Status == Device.Stati.normal)
					{
						// DisplayerTester is back
						ZalmetroLog.WriteLine("Device-status is normal - close dialog");
						dlgRs232Error.Close();
						dlgRs232Error = null;
					}
				}
			}
		}

		private void eldaTor_DeviceStateChanged(object sender, DeviceEventArgs deviceEventArgs)
		{
			if (InvokeRequired)
			{
				// Queuing can throw, for example when the form has no window handle. The event is
				// then dropped and nothing else happens.
				try
				{
					BeginInvoke(new DeviceEventHandler(eldaTor_DeviceStateChanged), new object[] { sender, deviceEventArgs });
				}
				catch
				{ }

				return;
			}

			if (this.IsDisposed)
				return;
			string s = "Changed state of ";
			ZalmetroLog.WriteLine(s + ((deviceEventArgs.device != null) ?
			                       deviceEventArgs.device.Category + " " + deviceEventArgs.device.Serialnumber + " to " + deviceEventArgs.device.Status :
			                       "device is null!"));
			// Network status is rechecked first, so devices affected by this change are redrawn
			// along with the device itself.
			IList<Device> changed = _upgradeManager.CheckNetworkStatus();
			RefreshView(changed);

			switch (deviceEventArgs.device.Category)
			{
				case Device.DeviceCategories.mobile:
					lvHandhelds.RefreshView(deviceEventArgs.device);
					if (deviceEventArgs.device.Devicetype == EldaTor.Device.DeviceType.CAESAR ||
					    deviceEventArgs.device.Devicetype == EldaTor.Device.DeviceType.HERMES)
					{
						LibManager.EldaTorInstance.sendMessage2SolDevice(
							deviceEventArgs.device.Serialnumber,
							new[] { Connector.MessageReceiver.StatusValue },
							GuiDevice.GetStatusAsText(deviceEventArgs.device));
					}
					break;
				case Device.DeviceCategories.ombs:
					lvOMBs.RefreshView(deviceEventArgs.device);
					break;
				case Device.DeviceCategories.omrs_and_omts:
					lvOMRsOMTs.RefreshView(deviceEventArgs.device);
					// Only the device the library reports as its RS-232 device changes the
					// connection label. A communication error shows "not connected", and every
					// other status shows "connected".
					if (deviceEventArgs.device == EldaTor.EldaTor.Rs232Device)
					{
						ZalmetroLog.WriteLine("Rs232Device -> set connected-state: " + deviceEventArgs.device.Status);
						if (deviceEventArgs.device.Status == Device.Stati.communication_error)
							statusLabelStatus.Text = ResourcesLocalized.notconnected;
						else
							statusLabelStatus.Text = ResourcesLocalized.connected;
					}
					break;
				default:
					string s2 = "Unknown device category: <" + deviceEventArgs.device.Category + ">!";
					ZalmetroLog.WriteLine(s2);
					System.Windows.Forms.MessageBox.Show(s2);
					break;
			}

			// The port and baud drop-downs are disabled while a firmware update runs on OMBs or
			// routers. PreventOrAllowShutdown runs next, also sets these two drop-downs, and its
			// value is the one that stays.
			EnableStatusDropDowns(!lvOMBs.FWUpdateInProgress && !lvOMRsOMTs.FWUpdateInProgress);
			PreventOrAllowShutdown(false);
		}

		/// <summary>
		/// Every changed device is passed to all three lists. Each list is handed the whole set,
		/// whatever the device's category.
		/// </summary>
		internal void RefreshView(IList<Device> devices)
		{
			foreach (Device device in devices)
			{
				this.lvOMRsOMTs.RefreshView(device);
				this.lvOMBs.RefreshView(device);
				this.lvHandhelds.RefreshView(device);
			}
		}

		/// <summary>
		/// The library's prevent flag is logged. The state that is applied comes from
		/// PreventOrAllowShutdown, which reads the lists.
		/// </summary>
		private void eldaTor_ShutdownAllowedStateChangedEvent(object sender, ShutdownEventArgs e)
		{
			if (InvokeRequired)
				BeginInvoke(new ShutdownAllowedStateChanged(eldaTor_ShutdownAllowedStateChangedEvent), new object[] { sender, e });
			else
			{
				if (this.IsDisposed)
					return;
				ZalmetroLog.WriteLine("PreventOrAllowShutdown(" + e.PreventShutdown + ")");
				PreventOrAllowShutdown(e.PreventShutdown);
			}
		}

		/// <summary>
		/// Stops the handheld's progress display and shows the file name and the serial number with
		/// the error text.
		/// </summary>
		private void eldaTor_UploadFileFailed(object sender, UploadFileErrorEventArgs e)
		{
			if (InvokeRequired)
				BeginInvoke(new EldaTor.EldaTor.UploadFileFailedEvent(eldaTor_UploadFileFailed), new object[] { sender, e });
			else
			{
				lvHandhelds.StopProgress(e.Device);
				System.Windows.Forms.MessageBox.Show(string.Format(ResourcesLocalized.uploadfile_error, Path.GetFileName(e.File), e.Device.Serialnumber) +
				                                     Environment.NewLine + e.ErrorMessage);
			}
		}
		#endregion

		#region Auto configuration
		/// <summary>
		/// This method is also called by lvOMBs, when a master is found or removed.
		/// Therefore this actually needs to be internal
		/// </summary>
		internal void CheckEnableDisableItems(bool anActionIsFinished)
		{
			// A started action disables both network lists. The timer's pending check is stopped,
			// and whether one was pending is remembered in _networkCheckTimerPending.
			if (!anActionIsFinished)
			{
				// An action is in progress -> disable options
				LvOMBs.EnableItems(false);
				LvOMRsOMTs.EnableItems(false);
				_actionInprogress = true;

				// Remember, if a network-check was pending
				_networkCheckTimerPending = ZalmetroTimer.StopWatching(_upgradeManagerSyncTimer);
			}
			else
			{
				// No Action is in progress
				// check, if there are communication-problems and remove them from the list

				if (LvHandhelds.AllNormalOrCommunicationError &&
				    LvOMBs.AllNormalOrCommunicationError &&
					LvOMRsOMTs.AllNormalOrCommunicationError)
				{
					// A actionfinished and no radiodevice reports status "communication-error":
					// Enable options
					LvOMBs.EnableItems(true);
					LvOMRsOMTs.EnableItems(true);
					_actionInprogress = false;
				}
			}

			// When an action just started, _actionInprogress is true, so this call only keeps the
			// request pending. After a finish that cleared _actionInprogress, it arms the timer.
			if (_networkCheckTimerPending)
				TriggerNetworkCheckTimer();
		}

		/// <summary>
		/// Runs a network check right away, outside the delayed timer.
		/// </summary>
		private void mnuAutoConfiguration_Click(object sender, EventArgs e)
		{
			_upgradeManager.CheckNetwork(true);
		}
		#endregion

		#region Basic GUI-configuration
		internal void PreventOrAllowShutdown(bool prevent)
		{
			// The lock is recomputed from the three lists, so the argument does not affect the
			// result. Any list that prevents shutdown locks Exit, the close box and all connection
			// settings, and makes the OMB list read-only.
			prevent = (lvHandhelds.PreventsShutdown || lvOMBs.PreventsShutdown || lvOMRsOMTs.PreventsShutdown);
			this._shutdownAllowed = !prevent;
			this.lblShutdownNotPossible.Visible = !this._shutdownAllowed;
			this.mnuFileExit.Enabled = this._shutdownAllowed;
			this.ControlBox = this._shutdownAllowed;
			this.lvOMBs.SetReadOnly(!this._shutdownAllowed);
			this.dropDownBaudRate.Enabled = this._shutdownAllowed;
			this.cmbCodepage.Enabled = this._shutdownAllowed;
			this.dropDownComPort.Enabled = this._shutdownAllowed;
			this.tssbHostPort.Enabled = this._shutdownAllowed;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Read by other classes to know whether the firmware versions have been read.
		/// </summary>
		internal bool FWVersionsAreInitialized
		{
			get { return _fwVersionsAreInitialized; }
		}
	
		/// <summary>
		/// These accessors give other classes access to the three list views.
		/// </summary>
		internal ListViewHandhelds LvHandhelds
		{
			get { return this.lvHandhelds; }
		}

		internal ListViewOMBs LvOMBs
		{
			get { return this.lvOMBs; }
		}

		internal ListViewOMRsOMTs LvOMRsOMTs
		{
			get { return this.lvOMRsOMTs; }
		}
		#endregion

		#region GUI-generated funtions
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container. The controls are disposed by base.Dispose as
			// children of the form.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = 
				new System.ComponentModel.ComponentResourceManager(typeof(DordaDex));

			this.mainMenu = new System.Windows.Forms.MenuStrip();
			this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuFileOpenLogFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuFileExit = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileDevices = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileRequestLogfiles = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileAbortDownloadLogfiles = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileUpgradeFirmware = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileAbortUpgradingFirmware = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileUpdateBeltprinterImages = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileRequestStatus = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileRequestSetup = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMobileExportMenucard = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOMB = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOMBUpgradeFirmware = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOMBCabletest = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOMBNetworkupdate = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuOMBChangeChannel = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOMBOptions = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOMRAndOMT = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOMRAndOMTUpgradeFirmware = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOMRAndOMTNetworkupdate = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuAutoConfiguration = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuFirmware = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuTools = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuToolsOmanRescue = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuToolsCableUpdateClassicHHT = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuToolsChannelOptimizer = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuToolsRangelogAnalyzer = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuToolsHHTSetup = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelpContents = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.statusBar = new System.Windows.Forms.StatusStrip();
			this.dropDownComPort = new System.Windows.Forms.ToolStripDropDownButton();
			this.tsSeparator1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.tssbHostPort = new System.Windows.Forms.ToolStripSplitButton();
			this.tsSeparator5 = new System.Windows.Forms.ToolStripStatusLabel();
			this.dropDownBaudRate = new System.Windows.Forms.ToolStripDropDownButton();
			this.toolStripLabelBaudCodepage = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripLabelCodePage = new System.Windows.Forms.ToolStripStatusLabel();
			this.tsSeparator2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.statusLabelForceUpdate = new System.Windows.Forms.ToolStripStatusLabel();
			this.tsSeparator4 = new System.Windows.Forms.ToolStripStatusLabel();
			this.statusLabelStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.tabOmanGui = new System.Windows.Forms.TabControl();
			this.tpDevices = new System.Windows.Forms.TabPage();
			this.split1 = new System.Windows.Forms.SplitContainer();
			this.lvOMRsOMTs = new Galvonia.DordaDex.GUI.ListViewOMRsOMTs();
			this.split2 = new System.Windows.Forms.SplitContainer();
			this.lvOMBs = new Galvonia.DordaDex.GUI.ListViewOMBs();
			this.lvHandhelds = new Galvonia.DordaDex.GUI.ListViewHandhelds();
			this.lblShutdownNotPossible = new System.Windows.Forms.Label();
			this.tpOptions = new System.Windows.Forms.TabPage();
			this.panel2 = new System.Windows.Forms.Panel();
			this.chkExtendedRangeCheck = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.chkForceFirmware = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.btnBrowseMenucard = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.lblMenucard = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.panelUploadSpecification = new System.Windows.Forms.Panel();
			this.radioUploadFont = new System.Windows.Forms.RadioButton();
			this.radioUploadMenucard = new System.Windows.Forms.RadioButton();
			this.radioUploadFirmware = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbCodepage = new System.Windows.Forms.ComboBox();
			this.tpBeltprinterImages = new System.Windows.Forms.TabPage();
			this.panelBeltprinterImageB = new System.Windows.Forms.Panel();
			this.lblBeltprinterImageB = new System.Windows.Forms.Label();
			this.btnLoadBeltprinterImageB = new System.Windows.Forms.Button();
			this.btnLoadBeltprinterImageA = new System.Windows.Forms.Button();
			this.panelBeltprinterImageA = new System.Windows.Forms.Panel();
			this.lblBeltprinterImageA = new System.Windows.Forms.Label();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.mainMenu.SuspendLayout();
			this.statusBar.SuspendLayout();
			this.tabOmanGui.SuspendLayout();
			this.tpDevices.SuspendLayout();
			this.split1.Panel1.SuspendLayout();
			this.split1.Panel2.SuspendLayout();
			this.split1.SuspendLayout();
			this.split2.Panel1.SuspendLayout();
			this.split2.Panel2.SuspendLayout();
			this.split2.SuspendLayout();
			this.tpOptions.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panelUploadSpecification.SuspendLayout();
			this.tpBeltprinterImages.SuspendLayout();
			this.panelBeltprinterImageB.SuspendLayout();
			this.panelBeltprinterImageA.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuFile,
			this.mnuMobileDevices,
			this.mnuOMB,
			this.mnuOMRAndOMT,
			this.mnuFirmware,
			this.mnuTools,
			this.mnuHelp});
			resources.ApplyResources(this.mainMenu, "mainMenu");
			this.mainMenu.Name = "mainMenu";
			// 
			// mnuFile
			// 
			this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuFileOpenLogFolder,
			this.toolStripSeparator1,
			this.mnuFileExit});
			this.mnuFile.Name = "mnuFile";
			resources.ApplyResources(this.mnuFile, "mnuFile");
			// 
			// mnuFileOpenLogFolder
			// 
			this.mnuFileOpenLogFolder.Name = "mnuFileOpenLogFolder";
			resources.ApplyResources(this.mnuFileOpenLogFolder, "mnuFileOpenLogFolder");
			this.mnuFileOpenLogFolder.Click += new System.EventHandler(this.mnuFileOpenLogFolder_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// mnuFileExit
			// 
			this.mnuFileExit.Name = "mnuFileExit";
			resources.ApplyResources(this.mnuFileExit, "mnuFileExit");
			this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
			// 
			// mnuMobileDevices
			// 
			this.mnuMobileDevices.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuMobileRequestLogfiles,
			this.mnuMobileAbortDownloadLogfiles,
			this.mnuMobileUpgradeFirmware,
			this.mnuMobileAbortUpgradingFirmware,
			this.mnuMobileUpdateBeltprinterImages,
			this.mnuMobileRequestStatus,
			this.mnuMobileRequestSetup,
			this.mnuMobileExportMenucard});
			this.mnuMobileDevices.Name = "mnuMobileDevices";
			resources.ApplyResources(this.mnuMobileDevices, "mnuMobileDevices");
			this.mnuMobileDevices.DropDownOpening += new System.EventHandler(this.mnuMobileDevices_DropDownOpening);
			this.mnuMobileDevices.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mnuMobileDevices_DropDownItemClicked);
			// 
			// mnuMobileRequestLogfiles
			// 
			this.mnuMobileRequestLogfiles.Name = "mnuMobileRequestLogfiles";
			resources.ApplyResources(this.mnuMobileRequestLogfiles, "mnuMobileRequestLogfiles");
			// 
			// mnuMobileAbortDownloadLogfiles
			// 
			this.mnuMobileAbortDownloadLogfiles.Name = "mnuMobileAbortDownloadLogfiles";
			resources.ApplyResources(this.mnuMobileAbortDownloadLogfiles, "mnuMobileAbortDownloadLogfiles");
			// 
			// mnuMobileUpgradeFirmware
			// 
			this.mnuMobileUpgradeFirmware.Name = "mnuMobileUpgradeFirmware";
			resources.ApplyResources(this.mnuMobileUpgradeFirmware, "mnuMobileUpgradeFirmware");
			// 
			// mnuMobileAbortUpgradingFirmware
			// 
			this.mnuMobileAbortUpgradingFirmware.Name = "mnuMobileAbortUpgradingFirmware";
			resources.ApplyResources(this.mnuMobileAbortUpgradingFirmware, "mnuMobileAbortUpgradingFirmware");
			// 
			// mnuMobileUpdateBeltprinterImages
			// 
			this.mnuMobileUpdateBeltprinterImages.Name = "mnuMobileUpdateBeltprinterImages";
			resources.ApplyResources(this.mnuMobileUpdateBeltprinterImages, "mnuMobileUpdateBeltprinterImages");
			// 
			// mnuMobileRequestStatus
			// 
			this.mnuMobileRequestStatus.Name = "mnuMobileRequestStatus";
			resources.ApplyResources(this.mnuMobileRequestStatus, "mnuMobileRequestStatus");
			// 
			// mnuMobileRequestSetup
			// 
			this.mnuMobileRequestSetup.Name = "mnuMobileRequestSetup";
			resources.ApplyResources(this.mnuMobileRequestSetup, "mnuMobileRequestSetup");
			// 
			// mnuMobileExportMenucard
			// 
			this.mnuMobileExportMenucard.Name = "mnuMobileExportMenucard";
			resources.ApplyResources(this.mnuMobileExportMenucard, "mnuMobileExportMenucard");
			// 
			// mnuOMB
			// 
			this.mnuOMB.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuOMBUpgradeFirmware,
			this.mnuOMBCabletest,
			this.mnuOMBNetworkupdate,
			this.toolStripSeparator2,
			this.mnuOMBChangeChannel,
			this.mnuOMBOptions});
			this.mnuOMB.Name = "mnuOMB";
			resources.ApplyResources(this.mnuOMB, "mnuOMB");
			this.mnuOMB.DropDownOpening += new System.EventHandler(this.mnuOMB_DropDownOpening);
			this.mnuOMB.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mnuOMB_DropDownItemClicked);
			// 
			// mnuOMBUpgradeFirmware
			// 
			this.mnuOMBUpgradeFirmware.Name = "mnuOMBUpgradeFirmware";
			resources.ApplyResources(this.mnuOMBUpgradeFirmware, "mnuOMBUpgradeFirmware");
			// 
			// mnuOMBCabletest
			// 
			this.mnuOMBCabletest.Name = "mnuOMBCabletest";
			resources.ApplyResources(this.mnuOMBCabletest, "mnuOMBCabletest");
			// 
			// mnuOMBNetworkupdate
			// 
			this.mnuOMBNetworkupdate.Name = "mnuOMBNetworkupdate";
			resources.ApplyResources(this.mnuOMBNetworkupdate, "mnuOMBNetworkupdate");
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// mnuOMBChangeChannel
			// 
			this.mnuOMBChangeChannel.Name = "mnuOMBChangeChannel";
			resources.ApplyResources(this.mnuOMBChangeChannel, "mnuOMBChangeChannel");
			// 
			// mnuOMBOptions
			// 
			this.mnuOMBOptions.Name = "mnuOMBOptions";
			resources.ApplyResources(this.mnuOMBOptions, "mnuOMBOptions");
			// 
			// mnuOMRAndOMT
			// 
			this.mnuOMRAndOMT.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuOMRAndOMTUpgradeFirmware,
			this.mnuOMRAndOMTNetworkupdate,
			this.mnuAutoConfiguration});
			this.mnuOMRAndOMT.Name = "mnuOMRAndOMT";
			resources.ApplyResources(this.mnuOMRAndOMT, "mnuOMRAndOMT");
			this.mnuOMRAndOMT.DropDownOpening += new System.EventHandler(this.mnuOMRAndOMT_DropDownOpening);
			this.mnuOMRAndOMT.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mnuOMRAndOMT_DropDownItemClicked);
			// 
			// mnuOMRAndOMTUpgradeFirmware
			// 
			this.mnuOMRAndOMTUpgradeFirmware.Name = "mnuOMRAndOMTUpgradeFirmware";
			resources.ApplyResources(this.mnuOMRAndOMTUpgradeFirmware, "mnuOMRAndOMTUpgradeFirmware");
			// 
			// mnuOMRAndOMTNetworkupdate
			// 
			this.mnuOMRAndOMTNetworkupdate.Name = "mnuOMRAndOMTNetworkupdate";
			resources.ApplyResources(this.mnuOMRAndOMTNetworkupdate, "mnuOMRAndOMTNetworkupdate");
			// 
			// mnuAutoConfiguration
			// 
			this.mnuAutoConfiguration.Name = "mnuAutoConfiguration";
			resources.ApplyResources(this.mnuAutoConfiguration, "mnuAutoConfiguration");
			this.mnuAutoConfiguration.Click += new System.EventHandler(this.mnuAutoConfiguration_Click);
			// 
			// mnuFirmware
			// 
			this.mnuFirmware.Name = "mnuFirmware";
			resources.ApplyResources(this.mnuFirmware, "mnuFirmware");
			this.mnuFirmware.Click += new System.EventHandler(this.mnuFirmware_Click);
			// 
			// mnuTools
			// 
			this.mnuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuToolsOmanRescue,
			this.mnuToolsCableUpdateClassicHHT,
			this.mnuToolsChannelOptimizer,
			this.mnuToolsRangelogAnalyzer,
			this.mnuToolsHHTSetup});
			this.mnuTools.Name = "mnuTools";
			resources.ApplyResources(this.mnuTools, "mnuTools");
			this.mnuTools.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mnuTools_DropDownItemClicked);
			// 
			// mnuToolsOmanRescue
			// 
			this.mnuToolsOmanRescue.Name = "mnuToolsOmanRescue";
			resources.ApplyResources(this.mnuToolsOmanRescue, "mnuToolsOmanRescue");
			// 
			// mnuToolsCableUpdateClassicHHT
			// 
			this.mnuToolsCableUpdateClassicHHT.Name = "mnuToolsCableUpdateClassicHHT";
			resources.ApplyResources(this.mnuToolsCableUpdateClassicHHT, "mnuToolsCableUpdateClassicHHT");
			// 
			// mnuToolsChannelOptimizer
			// 
			this.mnuToolsChannelOptimizer.Name = "mnuToolsChannelOptimizer";
			resources.ApplyResources(this.mnuToolsChannelOptimizer, "mnuToolsChannelOptimizer");
			// 
			// mnuToolsRangelogAnalyzer
			// 
			this.mnuToolsRangelogAnalyzer.Name = "mnuToolsRangelogAnalyzer";
			resources.ApplyResources(this.mnuToolsRangelogAnalyzer, "mnuToolsRangelogAnalyzer");
			// 
			// mnuToolsHHTSetup
			// 
			this.mnuToolsHHTSetup.Name = "mnuToolsHHTSetup";
			resources.ApplyResources(this.mnuToolsHHTSetup, "mnuToolsHHTSetup");
			// 
			// mnuHelp
			// 
			this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuHelpContents,
			this.mnuHelpAbout});
			this.mnuHelp.Name = "mnuHelp";
			resources.ApplyResources(this.mnuHelp, "mnuHelp");
			this.mnuHelp.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mnuHelp_DropDownItemClicked);
			// 
			// mnuHelpContents
			// 
			this.mnuHelpContents.Name = "mnuHelpContents";
			resources.ApplyResources(this.mnuHelpContents, "mnuHelpContents");
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Name = "mnuHelpAbout";
			resources.ApplyResources(this.mnuHelpAbout, "mnuHelpAbout");
			// 
			// statusBar
			// 
			resources.ApplyResources(this.statusBar, "statusBar");
			this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.dropDownComPort,
			this.tsSeparator1,
			this.tssbHostPort,
			this.tsSeparator5,
			this.dropDownBaudRate,
			this.toolStripLabelBaudCodepage,
			this.toolStripLabelCodePage,
			this.tsSeparator2,
			this.statusLabelForceUpdate,
			this.tsSeparator4,
			this.statusLabelStatus});
			this.statusBar.Name = "statusBar";
			// 
			// dropDownComPort
			// 
			this.dropDownComPort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(this.dropDownComPort, "dropDownComPort");
			this.dropDownComPort.Name = "dropDownComPort";
			this.dropDownComPort.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.dropDownComPort_DropDownItemClicked);
			// 
			// tsSeparator1
			// 
			this.tsSeparator1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.tsSeparator1.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.tsSeparator1.LinkColor = System.Drawing.Color.Red;
			this.tsSeparator1.Name = "tsSeparator1";
			resources.ApplyResources(this.tsSeparator1, "tsSeparator1");
			// 
			// tssbHostPort
			// 
			this.tssbHostPort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(this.tssbHostPort, "tssbHostPort");
			this.tssbHostPort.Name = "tssbHostPort";
			this.tssbHostPort.Click += new System.EventHandler(this.tssbHostPort_Click);
			// 
			// tsSeparator5
			// 
			this.tsSeparator5.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
			this.tsSeparator5.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.tsSeparator5.Name = "tsSeparator5";
			resources.ApplyResources(this.tsSeparator5, "tsSeparator5");
			// 
			// dropDownBaudRate
			// 
			this.dropDownBaudRate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(this.dropDownBaudRate, "dropDownBaudRate");
			this.dropDownBaudRate.Name = "dropDownBaudRate";
			this.dropDownBaudRate.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.dropDownBaudRate_DropDownItemClicked);
			// 
			// toolStripLabelBaudCodepage
			// 
			this.toolStripLabelBaudCodepage.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.toolStripLabelBaudCodepage.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.toolStripLabelBaudCodepage.LinkColor = System.Drawing.Color.Red;
			this.toolStripLabelBaudCodepage.Name = "toolStripLabelBaudCodepage";
			resources.ApplyResources(this.toolStripLabelBaudCodepage, "toolStripLabelBaudCodepage");
			// 
			// toolStripLabelCodePage
			// 
			resources.ApplyResources(this.toolStripLabelCodePage, "toolStripLabelCodePage");
			this.toolStripLabelCodePage.Name = "toolStripLabelCodePage";
			// 
			// tsSeparator2
			// 
			this.tsSeparator2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.tsSeparator2.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.tsSeparator2.LinkColor = System.Drawing.Color.Red;
			this.tsSeparator2.Name = "tsSeparator2";
			resources.ApplyResources(this.tsSeparator2, "tsSeparator2");
			// 
			// statusLabelForceUpdate
			// 
			this.statusLabelForceUpdate.Name = "statusLabelForceUpdate";
			resources.ApplyResources(this.statusLabelForceUpdate, "statusLabelForceUpdate");
			// 
			// tsSeparator4
			// 
			this.tsSeparator4.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.tsSeparator4.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.tsSeparator4.LinkColor = System.Drawing.Color.Red;
			this.tsSeparator4.Name = "tsSeparator4";
			resources.ApplyResources(this.tsSeparator4, "tsSeparator4");
			// 
			// statusLabelStatus
			// 
			resources.ApplyResources(this.statusLabelStatus, "statusLabelStatus");
			this.statusLabelStatus.Name = "statusLabelStatus";
			// 
			// tabOmanGui
			// 
			this.tabOmanGui.Controls.Add(this.tpDevices);
			this.tabOmanGui.Controls.Add(this.tpOptions);
			this.tabOmanGui.Controls.Add(this.tpBeltprinterImages);
			resources.ApplyResources(this.tabOmanGui, "tabOmanGui");
			this.tabOmanGui.Name = "tabOmanGui";
			this.tabOmanGui.SelectedIndex = 0;
			this.tabOmanGui.SelectedIndexChanged += new System.EventHandler(this.tabOmanGui_SelectedIndexChanged);
			// 
			// tpDevices
			// 
			this.tpDevices.Controls.Add(this.split1);
			this.tpDevices.Controls.Add(this.lblShutdownNotPossible);
			resources.ApplyResources(this.tpDevices, "tpDevices");
			this.tpDevices.Name = "tpDevices";
			this.tpDevices.UseVisualStyleBackColor = true;
			// 
			// split1
			// 
			resources.ApplyResources(this.split1, "split1");
			this.split1.Name = "split1";
			// 
			// split1.Panel1
			// 
			this.split1.Panel1.Controls.Add(this.lvOMRsOMTs);
			// 
			// split1.Panel2
			// 
			this.split1.Panel2.Controls.Add(this.split2);
			// 
			// lvOMRsOMTs
			// 
			resources.ApplyResources(this.lvOMRsOMTs, "lvOMRsOMTs");
			this.lvOMRsOMTs.FullRowSelect = true;
			this.lvOMRsOMTs.GridLines = true;
			this.lvOMRsOMTs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvOMRsOMTs.HideSelection = false;
			this.lvOMRsOMTs.Name = "lvOMRsOMTs";
			this.lvOMRsOMTs.OwnerDraw = true;
			this.lvOMRsOMTs.UpgradeManager = null;
			this.lvOMRsOMTs.UseCompatibleStateImageBehavior = false;
			this.lvOMRsOMTs.View = System.Windows.Forms.View.Details;
			// 
			// split2
			// 
			resources.ApplyResources(this.split2, "split2");
			this.split2.Name = "split2";
			// 
			// split2.Panel1
			// 
			this.split2.Panel1.Controls.Add(this.lvOMBs);
			// 
			// split2.Panel2
			// 
			this.split2.Panel2.Controls.Add(this.lvHandhelds);
			// 
			// lvOMBs
			// 
			resources.ApplyResources(this.lvOMBs, "lvOMBs");
			this.lvOMBs.FullRowSelect = true;
			this.lvOMBs.GridLines = true;
			this.lvOMBs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvOMBs.HideSelection = false;
			this.lvOMBs.Name = "lvOMBs";
			this.lvOMBs.OwnerDraw = true;
			this.lvOMBs.UpgradeManager = null;
			this.lvOMBs.UseCompatibleStateImageBehavior = false;
			this.lvOMBs.View = System.Windows.Forms.View.Details;
			// 
			// lvHandhelds
			// 
			resources.ApplyResources(this.lvHandhelds, "lvHandhelds");
			this.lvHandhelds.FullRowSelect = true;
			this.lvHandhelds.GridLines = true;
			this.lvHandhelds.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvHandhelds.HideSelection = false;
			this.lvHandhelds.Name = "lvHandhelds";
			this.lvHandhelds.OwnerDraw = true;
			this.lvHandhelds.UpgradeManager = null;
			this.lvHandhelds.UseCompatibleStateImageBehavior = false;
			this.lvHandhelds.View = System.Windows.Forms.View.Details;
			// 
			// lblShutdownNotPossible
			// 
			this.lblShutdownNotPossible.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblShutdownNotPossible, "lblShutdownNotPossible");
			this.lblShutdownNotPossible.ForeColor = System.Drawing.Color.Red;
			this.lblShutdownNotPossible.Name = "lblShutdownNotPossible";
			// 
			// tpOptions
			// 
			this.tpOptions.Controls.Add(this.panel2);
			this.tpOptions.Controls.Add(this.panel1);
			resources.ApplyResources(this.tpOptions, "tpOptions");
			this.tpOptions.Name = "tpOptions";
			this.tpOptions.UseVisualStyleBackColor = true;
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.BackColor = System.Drawing.Color.Transparent;
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel2.Controls.Add(this.chkExtendedRangeCheck);
			this.panel2.Controls.Add(this.label6);
			this.panel2.Controls.Add(this.label2);
			this.panel2.Controls.Add(this.chkForceFirmware);
			this.panel2.Name = "panel2";
			// 
			// chkExtendedRangeCheck
			// 
			resources.ApplyResources(this.chkExtendedRangeCheck, "chkExtendedRangeCheck");
			this.chkExtendedRangeCheck.Name = "chkExtendedRangeCheck";
			this.chkExtendedRangeCheck.UseVisualStyleBackColor = true;
			this.chkExtendedRangeCheck.CheckedChanged += new System.EventHandler(this.chkExtendedRangeCheck_CheckedChanged);
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.MistyRose;
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Name = "label2";
			// 
			// chkForceFirmware
			// 
			resources.ApplyResources(this.chkForceFirmware, "chkForceFirmware");
			this.chkForceFirmware.Name = "chkForceFirmware";
			this.chkForceFirmware.UseVisualStyleBackColor = true;
			this.chkForceFirmware.CheckedChanged += new System.EventHandler(this.chkForceFirmware_CheckedChanged);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.btnBrowseMenucard);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Controls.Add(this.lblMenucard);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.panelUploadSpecification);
			this.panel1.Controls.Add(this.cmbCodepage);
			this.panel1.Name = "panel1";
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.MistyRose;
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// btnBrowseMenucard
			// 
			resources.ApplyResources(this.btnBrowseMenucard, "btnBrowseMenucard");
			this.btnBrowseMenucard.Name = "btnBrowseMenucard";
			this.btnBrowseMenucard.UseVisualStyleBackColor = true;
			this.btnBrowseMenucard.Click += new System.EventHandler(this.btnBrowseMenucard_Click);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// lblMenucard
			// 
			this.lblMenucard.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.lblMenucard, "lblMenucard");
			this.lblMenucard.Name = "lblMenucard";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// panelUploadSpecification
			// 
			resources.ApplyResources(this.panelUploadSpecification, "panelUploadSpecification");
			this.panelUploadSpecification.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelUploadSpecification.Controls.Add(this.radioUploadFont);
			this.panelUploadSpecification.Controls.Add(this.radioUploadMenucard);
			this.panelUploadSpecification.Controls.Add(this.radioUploadFirmware);
			this.panelUploadSpecification.Controls.Add(this.label1);
			this.panelUploadSpecification.Name = "panelUploadSpecification";
			// 
			// radioUploadFont
			// 
			resources.ApplyResources(this.radioUploadFont, "radioUploadFont");
			this.radioUploadFont.Name = "radioUploadFont";
			this.radioUploadFont.TabStop = true;
			this.radioUploadFont.UseVisualStyleBackColor = true;
			this.radioUploadFont.CheckedChanged += new System.EventHandler(this.radioUpload_CheckedChanged);
			// 
			// radioUploadMenucard
			// 
			resources.ApplyResources(this.radioUploadMenucard, "radioUploadMenucard");
			this.radioUploadMenucard.Name = "radioUploadMenucard";
			this.radioUploadMenucard.TabStop = true;
			this.radioUploadMenucard.UseVisualStyleBackColor = true;
			this.radioUploadMenucard.CheckedChanged += new System.EventHandler(this.radioUpload_CheckedChanged);
			// 
			// radioUploadFirmware
			// 
			resources.ApplyResources(this.radioUploadFirmware, "radioUploadFirmware");
			this.radioUploadFirmware.Checked = true;
			this.radioUploadFirmware.Name = "radioUploadFirmware";
			this.radioUploadFirmware.TabStop = true;
			this.radioUploadFirmware.UseVisualStyleBackColor = true;
			this.radioUploadFirmware.CheckedChanged += new System.EventHandler(this.radioUpload_CheckedChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Name = "label1";
			// 
			// cmbCodepage
			// 
			this.cmbCodepage.BackColor = System.Drawing.SystemColors.Window;
			this.cmbCodepage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cmbCodepage, "cmbCodepage");
			this.cmbCodepage.FormattingEnabled = true;
			this.cmbCodepage.Name = "cmbCodepage";
			this.cmbCodepage.SelectedIndexChanged += new System.EventHandler(this.cmbCodepage_SelectedIndexChanged);
			// 
			// tpBeltprinterImages
			// 
			this.tpBeltprinterImages.Controls.Add(this.panelBeltprinterImageB);
			this.tpBeltprinterImages.Controls.Add(this.btnLoadBeltprinterImageB);
			this.tpBeltprinterImages.Controls.Add(this.btnLoadBeltprinterImageA);
			this.tpBeltprinterImages.Controls.Add(this.panelBeltprinterImageA);
			resources.ApplyResources(this.tpBeltprinterImages, "tpBeltprinterImages");
			this.tpBeltprinterImages.Name = "tpBeltprinterImages";
			this.tpBeltprinterImages.UseVisualStyleBackColor = true;
			// 
			// panelBeltprinterImageB
			// 
			resources.ApplyResources(this.panelBeltprinterImageB, "panelBeltprinterImageB");
			this.panelBeltprinterImageB.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelBeltprinterImageB.Controls.Add(this.lblBeltprinterImageB);
			this.panelBeltprinterImageB.Name = "panelBeltprinterImageB";
			// 
			// lblBeltprinterImageB
			// 
			resources.ApplyResources(this.lblBeltprinterImageB, "lblBeltprinterImageB");
			this.lblBeltprinterImageB.Name = "lblBeltprinterImageB";
			// 
			// btnLoadBeltprinterImageB
			// 
			resources.ApplyResources(this.btnLoadBeltprinterImageB, "btnLoadBeltprinterImageB");
			this.btnLoadBeltprinterImageB.Name = "btnLoadBeltprinterImageB";
			this.btnLoadBeltprinterImageB.UseVisualStyleBackColor = true;
			this.btnLoadBeltprinterImageB.Click += new System.EventHandler(this.btnLoadBeltprinterImageB_Click);
			// 
			// btnLoadBeltprinterImageA
			// 
			resources.ApplyResources(this.btnLoadBeltprinterImageA, "btnLoadBeltprinterImageA");
			this.btnLoadBeltprinterImageA.Name = "btnLoadBeltprinterImageA";
			this.btnLoadBeltprinterImageA.UseVisualStyleBackColor = true;
			this.btnLoadBeltprinterImageA.Click += new System.EventHandler(this.btnLoadBeltprinterImageA_Click);
			// 
			// panelBeltprinterImageA
			// 
			resources.ApplyResources(this.panelBeltprinterImageA, "panelBeltprinterImageA");
			this.panelBeltprinterImageA.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelBeltprinterImageA.Controls.Add(this.lblBeltprinterImageA);
			this.panelBeltprinterImageA.Name = "panelBeltprinterImageA";
			// 
			// lblBeltprinterImageA
			// 
			resources.ApplyResources(this.lblBeltprinterImageA, "lblBeltprinterImageA");
			this.lblBeltprinterImageA.Name = "lblBeltprinterImageA";
			// 
			// DordaDex
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabOmanGui);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.mainMenu);
			this.MainMenuStrip = this.mainMenu;
			this.Name = "DordaDex";
			this.mainMenu.ResumeLayout(false);
			this.mainMenu.PerformLayout();
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			this.tabOmanGui.ResumeLayout(false);
			this.tpDevices.ResumeLayout(false);
			this.split1.Panel1.ResumeLayout(false);
			this.split1.Panel2.ResumeLayout(false);
			this.split1.ResumeLayout(false);
			this.split2.Panel1.ResumeLayout(false);
			this.split2.Panel2.ResumeLayout(false);
			this.split2.ResumeLayout(false);
			this.tpOptions.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panelUploadSpecification.ResumeLayout(false);
			this.panelUploadSpecification.PerformLayout();
			this.tpBeltprinterImages.ResumeLayout(false);
			this.panelBeltprinterImageB.ResumeLayout(false);
			this.panelBeltprinterImageA.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
