/*
 * Serves the driver's REST endpoints: a version document, an XML listing of every known Hermes
 * (Sol) and Classic device, commands posted to a Sol device, and the progress of a firmware
 * update. Device lists are read from the static device tables of HermesCommProxy and OMCommProxy,
 * which those proxies fill from incoming telegrams, so the service only reports what they have
 * seen. Each OMCommProxy takes a reference on the shared instance when built and releases it on
 * dispose, and the service is stopped when the count reaches zero. Commands are checked in a fixed
 * order: body format, then device line and existence, then the command type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Threading;
using System.Text;
using System.IO;

using GALVONIA.ZalmetroDRV.CMC.REST;
using GALVONIA.ZalmetroDRV.CMC.REST.Attributes;
using GALVONIA.ZalmetroDRV.CMC.HTTPd;
using GALVONIA.ZalmetroDRV.CMC.MIME;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.Devices.Classic.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.CMC.Service {
	using Proxy;
	using Hermes = GALVONIA.ZalmetroDRV.Devices.Hermes;

	/// <summary>
	/// A Singleton-Implementation for OMComm-specific REST Services
	/// </summary>
	/// <remarks>
	/// Using a "Singleton Implementation for this purpose is recommended
	/// because all OMComm-Instances must be present within the same AppDomain.
	/// 
	/// Note:
	/// We don't care for thread-safety of the Singleton (except for
	/// those things needed for the reference counting), because we assume that
	/// either only one HttpListenerWorker will call REST methods or
	/// the simple non-concurrent case of multiple calls that can not interfere with each other.
	/// This is true because
	///  a) All methods are not modifying the internal state
	/// and
	///  b) The only parameter of each method is passed on by the HttpListenerWorker
	/// </remarks>
	internal sealed class CMCService : RESTService {
		#region Singleton
		/// <summary>
		/// Created once by the static initializer; every proxy and handler goes through Instance to
		/// reach this same object.
		/// </summary>
		private static readonly CMCService _instance = new CMCService();

		public static CMCService Instance {
			get {
				return _instance;
			}
		}
		#endregion

		public CMCService() {
		}

		#region Reference counting
		private int _references = 0;

		/// <summary>
		/// Called from each OMCommProxy constructor; Interlocked keeps the count exact when proxies
		/// are created or disposed on different threads.
		/// </summary>
		public int AddRef() {
			return Interlocked.Increment(ref _references);
		}

		/// <summary>
		/// Paired with AddRef. With two proxies the count goes 2 to 1 (service keeps running) and
		/// then 1 to 0, which calls the inherited Stop.
		/// </summary>
		public int Release() {
			int refsLeft = Interlocked.Decrement(ref _references);
			if (refsLeft == 0)
				Stop();
			return refsLeft;
		}
		#endregion

		#region REST Methods
		/// <summary>
		/// Builds the version document by hand with a fixed driver-version string and returns it
		/// serialized.
		/// </summary>
		[Handler(@"^/version$")]
		public string GetVersion() {
			XmlDocument doc = new XmlDocument();
			XmlElement ve = doc.CreateElement("version");
			doc.AppendChild(ve);
			XmlElement driverVersion = doc.CreateElement("driver-version");
			driverVersion.InnerText = "2.18.0.0";
			ve.AppendChild(driverVersion);
			return RESTService.XmlToString(doc);
		}

		/// <summary>
		/// Builds one devices document with a hermes-device element per Sol entry, followed by a
		/// classic-device element per Classic entry. An empty document with only the root is
		/// returned when no device has been seen yet.
		/// </summary>
		[Handler(@"^/devices$")]
		public string GetDeviceData() {
			XmlDocument doc = new XmlDocument();
			XmlElement de = doc.CreateElement("devices");
			doc.AppendChild(de);
			foreach (HermesCommProxy.HermesDeviceInfo hdi in HermesCommProxy.Devices.Values) {
				XmlElement dev = doc.CreateElement("hermes-device");
				dev.SetAttribute("snr", hdi.snr.ToString());
				dev.SetAttribute("model", "SOL");
				// The Bluetooth bit marks a Sol+, and MSR is checked before NFC. A device
				// reporting Bluetooth, MSR and NFC is therefore named "Sol+ MSR", and one with
				// neither MSR nor NFC is named "Sol+".
				if ((hdi.powerOnData.HardwareOptions & Hermes.SolDevice.HardwareOptions.BluetoothAvailable) != 0) {
					/* Sol+ */
					if ((hdi.powerOnData.HardwareOptions & Hermes.SolDevice.HardwareOptions.MSRAvailable) != 0)
						dev.SetAttribute("model-name", "Sol+ MSR");
					else if ((hdi.powerOnData.HardwareOptions & Hermes.SolDevice.HardwareOptions.NFCAvailable) != 0)
						dev.SetAttribute("model-name", "Sol+ NFC");
					else
						dev.SetAttribute("model-name", "Sol+");
				} else {
					/* Sol/Sol-T */
					dev.SetAttribute("model-name", "Sol");
				}
				if ((hdi.powerOnData.Reserved0Options & Hermes.SolDevice.Reserved0.Emulation) != 0)
					dev.SetAttribute("emulation", XmlConvert.ToString(true));
				XmlElement lastTelegramTime = doc.CreateElement("last-telegram-time");
				// The "s" format gives the sortable yyyy-MM-ddTHH:mm:ss form without a time zone.
				lastTelegramTime.InnerText = hdi.lastTelegramTime.ToString("s");
				dev.AppendChild(lastTelegramTime);
				// lastPowerOffTime is nullable and is written only once a power-off time exists;
				// the lastTelegramTime variable is reused for this element.
				if (hdi.lastPowerOffTime != null) {
					lastTelegramTime = doc.CreateElement("poweroff-time");
					lastTelegramTime.InnerText = ((DateTime)hdi.lastPowerOffTime).ToString("s");
					dev.AppendChild(lastTelegramTime);
				}
				FillSolPowerOnData(hdi.powerOnData, dev, doc);
				de.AppendChild(dev);
			}
			foreach (OMCommProxy.ClassicDeviceInfo cdi in OMCommProxy.Devices.Values) {
				XmlElement dev = doc.CreateElement("classic-device");
				dev.SetAttribute("snr", cdi.snr.ToString());
				// The model attribute carries the raw enum name, while model-name below is the
				// display name chosen from the type and the Bluetooth option.
				dev.SetAttribute("model", cdi.powerOnData.DeviceType.ToString());
				string modelName;
				switch (cdi.powerOnData.DeviceType) {
					case GALVONIADeviceType.DON: modelName = "Don"; break;
					case GALVONIADeviceType.LEO: modelName = "Leo"; break;
					// For LEO_2 and MAX the Bluetooth option picks the name. A LEO_2 with
					// Bluetooth becomes "Leo2plus", without it "Leo2"; any type not listed falls
					// back to its enum name.
					case GALVONIADeviceType.LEO_2:
						if (cdi.powerOnData.DeviceOptions.BluetoothAvailable)
							modelName = "Leo2plus";
						else
							modelName = "Leo2";
						break;
					case GALVONIADeviceType.MAX:
						if (cdi.powerOnData.DeviceOptions.BluetoothAvailable)
							modelName = "Max/Max2plus";
						else
							modelName = "Max2";
						break;
					default: modelName = cdi.powerOnData.DeviceType.ToString(); break;
				}

				dev.SetAttribute("model-name", modelName);
				if (cdi.powerOnData.IsEmulation)
					dev.SetAttribute("emulation", XmlConvert.ToString(true));

				XmlElement lastTelegramTime = doc.CreateElement("last-telegram-time");
				lastTelegramTime.InnerText = cdi.lastTelegramTime.ToString("s");
				dev.AppendChild(lastTelegramTime);
				FillClassicPowerOnData(cdi.powerOnData, dev, doc);
				de.AppendChild(dev);
			}
			return RESTService.XmlToString(doc);
		}

		/// <summary>
		/// Accepts a command for one device as either a plain text/xml body or a multipart body
		/// whose text/xml part holds the command. The other parts are kept in mimePayload for the
		/// firmware updater. mimePayload stays null for plain XML.
		/// </summary>
		[Handler(@"^/devices/(.+)$", Handler.MethodType.POST)]
		public RESTResponse PostDeviceCommand(HttpRequest req, string deviceID) {
			XmlDocument doc = new XmlDocument();
			MimeMultipart mimePayload = null;

			#region Parse XML Post Data
			if (!req.Headers["content-type"].StartsWith("text/xml")) {
				if (req.Headers["content-type"].StartsWith("multipart/")) {
					// #1.5.0-Feature #2.2.0-Feature - Multipart/Mime-Content for
					//      Firmwareupdate
					mimePayload = new MimeMultipart();
					// A multipart request without a boundary parameter is rejected with 400 before
					// any parsing is done.
					var boundary = MimeMultipart.ParseBoundaryFromHeaderLine(
						req.Headers["content-type"]
					);
					if (boundary == null)
						throw new RESTException(HttpStatusCode.BadRequest,
							"No MIME boundary specified"
						);
					mimePayload.Parse(boundary, req.Body);
					var xmlPart = mimePayload.FindPartWithContentType("text/xml");
					if (!xmlPart.HasValue) 
						throw new RESTException(HttpStatusCode.BadRequest,
							"XML body not found within MIME parts"
						);
					var xmlData = xmlPart.Value.data;
					// The XML part is a byte segment into the parsed body, so only Count bytes
					// starting at Offset are decoded as UTF-8.
					doc.LoadXml(System.Text.Encoding.UTF8.GetString(xmlData.Array, xmlData.Offset, xmlData.Count));
				} else {
					throw new RESTException(HttpStatusCode.BadRequest,
						"Unsupported Content-Type: " + req.Headers["content-type"]
					);
				}
			} else {
				doc.LoadXml(req.BodyAsString);
			}
			#endregion

			#region Determine device
			// An ID such as "12345" becomes 12345; anything Int32.Parse rejects ends in 400
			// through ParseSerialNo.
			int snr = ParseSerialNo(deviceID);
			/*
			 * Currently we're only supporting commands for SOL/SOL+ so fail fast
			 * if we got aimed at Classic-line device.
			 */
			if (OMCommProxy.Devices.ContainsKey(snr))
				throw new RESTException(HttpStatusCode.MethodNotAllowed,
					"Commands are not supported for classic-line devices"
				);
			// Classic serials are checked first so they get 405; a serial unknown to both tables
			// gets 404.
			if (!HermesCommProxy.Devices.ContainsKey(snr))
				throw new RESTException(HttpStatusCode.NotFound,
					"No device with SNR " + snr + " found"
				);
			#endregion

			#region Determine command type
			// The command name comes from the type attribute of the root element, e.g. <command
			// type="touch-calibrate"/> selects calibration.
			XmlNode command = doc.SelectSingleNode("/command/@type");
			if (command == null)
				throw new RESTException(HttpStatusCode.BadRequest,
					"/command/@type not found"
				);
			string cmd = command.Value;
			#endregion
			if (cmd == "touch-calibrate") {
				#region Touch calibration
				return RunTouchCalibrate(req, snr);
				#endregion
			}
			#region #2.2.0-Feature - Firmware-Update-Command
			else if (cmd == "firmware-update") {
				// #2.2.0-Feature: Firmware-Update-Command
				var fwUpdater = new CMCServiceFirmwareUpdate(req, snr, doc, mimePayload);
				// The updater receives the parsed XML and the MIME parts; its outcome is later
				// reported through GetFirmwareUpdateStatus.
				return fwUpdater.RunUpdate();
			}
			#endregion
			else {
				// An unrecognised command type is reported as 404, not 400.
				throw new RESTException(HttpStatusCode.NotFound, 
					"Requested command is unknown"
				);
			}
		}

		#region #2.2.0-Feature - Firmware-Update-Status
		/// <summary>
		/// Maps the recorded update state for a serial to a status code: 202 while in progress or
		/// waiting for power-on, 204 on success, 503 carrying the description after an exception,
		/// and 400 carrying the description on failure. A serial with no recorded update gets 404.
		/// </summary>
		[Handler(@"^/devices/(.+)/firmware-update$")]
		public RESTResponse GetFirmwareUpdateStatus(HttpRequest req, string deviceID) {
			int snr = ParseSerialNo(deviceID);
			var status = CMCServiceFirmwareUpdate.GetStatusForSNR(snr);
			if (!status.HasValue) {
				throw new RESTException(
				           	HttpStatusCode.NotFound,
				           	"The given serial number isn't known to have been updated"
				           );
			}
			switch (status.Value.status) {
				case CMCServiceFirmwareUpdateStatus.Status.InProgress:
				case CMCServiceFirmwareUpdateStatus.Status.WaitingForPowerOn:
					return new RESTResponse(HttpStatusCode.Accepted);
				case CMCServiceFirmwareUpdateStatus.Status.Exception:
					throw new RESTException(HttpStatusCode.ServiceUnavailable, status.Value.description);
				case CMCServiceFirmwareUpdateStatus.Status.Failure:
					throw new RESTException(HttpStatusCode.BadRequest, status.Value.description);
				case CMCServiceFirmwareUpdateStatus.Status.Success:
					// Return 204 indicating that the update has been SUCCESSFUL!
					return new RESTResponse(HttpStatusCode.NoContent);
				// A status value outside the listed cases yields null instead of a response
				// object.
				default:
					return null;
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Catches every exception from Int32.Parse, including bad format, overflow and null, so a
		/// bad ID always reaches the client as 400 with the offending text.
		/// </summary>
		private static int ParseSerialNo(string s) {
			try {
				return System.Int32.Parse(s);
			}
			catch (System.Exception) {
				throw new RESTException(HttpStatusCode.BadRequest,
				                   "Invalid serial no.: " + s
					);
			}
		}

		#region #2.2.0-Feature: Hidden command tunneling
		/// <summary>
		/// Starts the touch calibration process in view mode on A10
		/// </summary>
		private RESTResponse RunTouchCalibrate(HttpRequest req, int snr) {
			// The telegram bytes and the block parameters are passed through as they stand to
			// HermesCommProxy for this serial.
			IList<byte> calTele = new byte[] { 1, 0x11, 2 };
			var cmd = new GALVONIA.ZalmetroDRV.Utils.Hermes.RawCommandBlock(15, 2, false, calTele);
			HermesCommProxy.InjectCommandBlocksForDevice(snr, new[] {cmd});
			
			// Returns 204 as soon as the block has been handed over; the outcome of the
			// calibration is not reported here.
			return new RESTResponse(HttpStatusCode.NoContent);
		}
		#endregion

		#region Helpers to fill in the data
		/// <summary>
		/// Writes one file-group element holding its checksum and file-count children.
		/// </summary>
		private static void AppendFileInfo(XmlDocument doc, XmlElement dev, string elemName, Devices.Classic.Commands.PowerOnInstruction.FileInfo fi) {
			XmlElement el = doc.CreateElement(elemName);
			AppendXmlElemWithText(doc, el, "checksum", fi.checksum.ToString());
			AppendXmlElemWithText(doc, el, "file-count", fi.count.ToString());
			dev.AppendChild(el);
		}

		/// <summary>
		/// Writes an empty element whose only content is a name attribute; used for the capability
		/// lists.
		/// </summary>
		private static void AppendXmlElemWithNameAttr(XmlDocument doc, XmlElement dev, string elemName, string attrNameVal) {
			XmlElement el = doc.CreateElement(elemName);
			el.SetAttribute("name", attrNameVal);
			dev.AppendChild(el);
		}

		/// <summary>
		/// Appends the Classic power-on details to the device element. Version is always written.
		/// The three file groups are written only when present, disk-info only when DiskSize is
		/// non-zero, and the counters block only when HardwareOptionChangeCount has a value. Both
		/// counters are written inside that block.
		/// </summary>
		private static void FillClassicPowerOnData(Devices.Classic.Commands.PowerOnInstruction powerOnData, XmlElement dev, XmlDocument doc) {
			AppendXmlElemWithText(doc, dev, "version", powerOnData.Version.ToString());
			if (powerOnData.StaticSelectionFiles != null)
				AppendFileInfo(doc, dev, "list-info", powerOnData.StaticSelectionFiles);
			if (powerOnData.StaticMacroFiles != null)
				AppendFileInfo(doc, dev, "macro-info", powerOnData.StaticMacroFiles);
			if (powerOnData.OtherFiles != null)
				AppendFileInfo(doc, dev, "other-info", powerOnData.OtherFiles);

			if (powerOnData.DiskSize != 0) {
				XmlElement el = doc.CreateElement("disk-info");
				AppendXmlElemWithText(doc, el, "capacity", powerOnData.DiskSize.ToString());
				AppendXmlElemWithText(doc, el, "free", powerOnData.DiskFree.ToString());
				dev.AppendChild(el);
			}

			if (powerOnData.HardwareOptionChangeCount != null) {
				XmlElement countersRoot = doc.CreateElement("counters");
				XmlElement el = doc.CreateElement("counter");
				el.SetAttribute("name", "removeables");
				el.InnerText = powerOnData.HardwareOptionChangeCount.Value.ToString();
				countersRoot.AppendChild(el);

				el = doc.CreateElement("counter");
				el.SetAttribute("name", "btlink");
				el.InnerText = powerOnData.BluetoothLinkListChangeCount.Value.ToString();
				countersRoot.AppendChild(el);

				dev.AppendChild(countersRoot);
			}

			// The classic-capabilities element is always appended, and stays empty when no option
			// flag is set.
			XmlElement cabil = doc.CreateElement("classic-capabilities");
			if (powerOnData.DeviceOptions.BarcodeScannerAvailable)
				AppendXmlElemWithNameAttr(doc, cabil, "classic-capability", "Barcode");
			if (powerOnData.DeviceOptions.BluetoothAvailable)
				AppendXmlElemWithNameAttr(doc, cabil, "classic-capability", "Bluetooth");
			if (powerOnData.DeviceOptions.ISOTransponderAvailable)
				AppendXmlElemWithNameAttr(doc, cabil, "classic-capability", "ISO_TP");
			if (powerOnData.DeviceOptions.LegicTransponderAvailable)
				AppendXmlElemWithNameAttr(doc, cabil, "classic-capability", "Legic_TP");
			if (powerOnData.DeviceOptions.MagneticCardReaderAvailable)
				AppendXmlElemWithNameAttr(doc, cabil, "classic-capability", "MSR");
			if (powerOnData.DeviceOptions.OrderCardAvailable)
				AppendXmlElemWithNameAttr(doc, cabil, "classic-capability", "Ordercard");
			dev.AppendChild(cabil);
		}

		private static void AppendXmlElemWithText(XmlDocument doc, XmlElement where, string name, string value) {
			XmlElement el = doc.CreateElement(name);
			el.InnerText = value;
			where.AppendChild(el);
		}

		/// <summary>
		/// Appends the Sol capabilities, the connection type and four numeric fields. SolO is
		/// written when the SolT bit is clear, so each device lists exactly one of SolO and SolT.
		/// </summary>
		private static void FillSolPowerOnData(DeviceEVENTSolPowerOn powerOnData, XmlElement dev, XmlDocument doc) {
			XmlElement cabil = doc.CreateElement("hermes-capabilities");
			if ((powerOnData.HardwareOptions & Hermes.SolDevice.HardwareOptions.BluetoothAvailable) != 0)
				AppendXmlElemWithNameAttr(doc, cabil, "hermes-capability", "Bluetooth");
			if ((powerOnData.HardwareOptions & Hermes.SolDevice.HardwareOptions.SolT) == 0)
				AppendXmlElemWithNameAttr(doc, cabil, "hermes-capability", "SolO");
			else
				AppendXmlElemWithNameAttr(doc, cabil, "hermes-capability", "SolT");
			if ((powerOnData.HardwareOptions & Hermes.SolDevice.HardwareOptions.OrdercardAvailable) != 0)
				AppendXmlElemWithNameAttr(doc, cabil, "hermes-capability", "Ordercard");
			if ((powerOnData.HardwareOptions & Hermes.SolDevice.HardwareOptions.MSRAvailable) != 0)
				AppendXmlElemWithNameAttr(doc, cabil, "hermes-capability", "MSR");
			if ((powerOnData.HardwareOptions & Hermes.SolDevice.HardwareOptions.NFCAvailable) != 0)
				AppendXmlElemWithNameAttr(doc, cabil, "hermes-capability", "NFC");
			dev.AppendChild(cabil);

			XmlElement conn = doc.CreateElement("connection");
			// Only an IP connection is reported as ethernet; every other connection type is
			// reported as radio.
			if (powerOnData.ConnectionType == HermesManager.ConnectionType.IP)
				conn.SetAttribute("type", "ethernet");
			else
				conn.SetAttribute("type", "radio");
			dev.AppendChild(conn);

			AppendXmlElemWithText(doc, dev, "resource-checksum", powerOnData.ResourceChecksum.ToString());
			AppendXmlElemWithText(doc, dev, "data-checksum", powerOnData.DataChecksum.ToString());
			AppendXmlElemWithText(doc, dev, "version", powerOnData.Version.ToString());
			AppendXmlElemWithText(doc, dev, "session-id", powerOnData.SessionID.ToString());
		}
		#endregion
	}
}
