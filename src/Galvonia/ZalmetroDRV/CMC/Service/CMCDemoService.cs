using System.Xml;
using System.Xml.Serialization;
using System.Net;

using GALVONIA.ZalmetroDRV.CMC.REST;
using GALVONIA.ZalmetroDRV.CMC.REST.Attributes;

namespace GALVONIA.ZalmetroDRV.CMC.Service {
	using Proxy;

	/// <summary>
	/// CMCService specialization to work "offline" -- i.e, when there is no hardware available (for development hosts).
	/// </summary>
	public class CMCDemoService : RESTService {
		[XmlRoot("version")]
		public class VersionInfo {
			[XmlElement("driver-version")]
			public string driverVersion;
		}

		private XmlDocument _dummyData;
		private static readonly XmlSerializer _versionInfoSerializer =
			new XmlSerializer(typeof(VersionInfo));

		/// <summary>
		/// The file is loaded once at construction; a missing or malformed file makes the
		/// constructor throw.
		/// </summary>
		public CMCDemoService(string dummyDataPath) {
			_dummyData = new XmlDocument();
			_dummyData.Load(dummyDataPath);
		}

		[Handler(@"^/version$")]
		public string GetVersion() {
			VersionInfo vi = new VersionInfo();
			vi.driverVersion = "1.2.3.4";
			return RESTService.XmlToString(_versionInfoSerializer, vi);
		}

		[Handler(@"^/devices/(.+)$")]
		public object GetDeviceData(string rangeDef) {
			// Only "all" is served; any other range returns 404.
			if (rangeDef == "all") {
				/* Return the canned data */
				return _dummyData;
			} else {
				/* Fail for everything else */
				throw new RESTException(HttpStatusCode.NotFound);
			}
		}
	}
}
