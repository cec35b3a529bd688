/*
 * Defines protobuf-net message contracts for a request/response protocol that reads and changes
 * device info, network, logging, radio and accelerator settings. A Response message holds one
 * optional nested message per operation. Most nested responses report success or failure through a
 * shared Result message. Every field uses a declared default that matches its field initializer,
 * so protobuf-net leaves default values off the wire and a reader gets the same values back from
 * the initializers. Each class keeps unrecognised wire fields in a private extension object, so
 * they survive a read-then-write round trip.
 */
namespace Com.Fenvivia.Danube.Systemcenteragent.Protobuf {
  /// <summary>
  /// Acts as the outer envelope for replies, with one nullable slot per operation, numbered 1 to
  /// 20. Nothing in the class limits how many slots are set. Every non-null slot is serialized, and
  /// a reader learns which operation answered by checking which properties are non-null after
  /// deserializing.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Response")]
  internal class Response : global::ProtoBuf.IExtensible {
    /// <summary>
    /// Holds wire fields that no ProtoMember on this class claims. protobuf-net creates it lazily
    /// through GetExtensionObject when such a field appears while reading, and writes its contents
    /// back out on serialization.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// The number in ProtoMember is the field's identity on the wire. The Name string is only a
    /// label, so renaming a property is harmless, but renumbering breaks compatibility with
    /// already-encoded data and with the other side of the protocol.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"get_device_info_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public GetDeviceInfoResponse GetDeviceInfoResponse {
      get { return _getDeviceInfoResponse; }
      set { _getDeviceInfoResponse = value; }
    }
    /// <summary>
    /// A null slot is skipped entirely when writing. An empty but non-null sub-message is still
    /// written as a tag plus a zero length, so the reader sees it as present.
    /// </summary>
    private GetDeviceInfoResponse _getDeviceInfoResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"get_network_settings_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public GetNetworkSettingsResponse GetNetworkSettingsResponse {
      get { return _getNetworkSettingsResponse; }
      set { _getNetworkSettingsResponse = value; }
    }
    private GetNetworkSettingsResponse _getNetworkSettingsResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"set_network_settings_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SetNetworkSettingsResponse SetNetworkSettingsResponse {
      get { return _setNetworkSettingsResponse; }
      set { _setNetworkSettingsResponse = value; }
    }
    private SetNetworkSettingsResponse _setNetworkSettingsResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"get_device_settings_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public GetDeviceSettingsResponse GetDeviceSettingsResponse {
      get { return _getDeviceSettingsResponse; }
      set { _getDeviceSettingsResponse = value; }
    }
    private GetDeviceSettingsResponse _getDeviceSettingsResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"set_device_settings_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SetDeviceSettingsResponse SetDeviceSettingsResponse {
      get { return _setDeviceSettingsResponse; }
      set { _setDeviceSettingsResponse = value; }
    }
    private SetDeviceSettingsResponse _setDeviceSettingsResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"get_apps_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public GetAppsResponse GetAppsResponse {
      get { return _getAppsResponse; }
      set { _getAppsResponse = value; }
    }
    private GetAppsResponse _getAppsResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"install_app_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public InstallAppResponse InstallAppResponse {
      get { return _installAppResponse; }
      set { _installAppResponse = value; }
    }
    private InstallAppResponse _installAppResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"uninstall_app_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public UninstallAppResponse UninstallAppResponse {
      get { return _uninstallAppResponse; }
      set { _uninstallAppResponse = value; }
    }
    private UninstallAppResponse _uninstallAppResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"get_app_settings_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public GetAppSettingsResponse GetAppSettingsResponse {
      get { return _getAppSettingsResponse; }
      set { _getAppSettingsResponse = value; }
    }
    private GetAppSettingsResponse _getAppSettingsResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"install_firmware_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public InstallFirmwareResponse InstallFirmwareResponse {
      get { return _installFirmwareResponse; }
      set { _installFirmwareResponse = value; }
    }
    private InstallFirmwareResponse _installFirmwareResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"send_file_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SendFileResponse SendFileResponse {
      get { return _sendFileResponse; }
      set { _sendFileResponse = value; }
    }
    private SendFileResponse _sendFileResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"retrieve_file_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public RetrieveFileResponse RetrieveFileResponse {
      get { return _retrieveFileResponse; }
      set { _retrieveFileResponse = value; }
    }
    private RetrieveFileResponse _retrieveFileResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"delete_file_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public DeleteFileResponse DeleteFileResponse {
      get { return _deleteFileResponse; }
      set { _deleteFileResponse = value; }
    }
    private DeleteFileResponse _deleteFileResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"file_info_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public FileInfoResponse FileInfoResponse {
      get { return _fileInfoResponse; }
      set { _fileInfoResponse = value; }
    }
    private FileInfoResponse _fileInfoResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"screenshot_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public ScreenshotResponse ScreenshotResponse {
      get { return _screenshotResponse; }
      set { _screenshotResponse = value; }
    }
    private ScreenshotResponse _screenshotResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"reboot_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public RebootResponse RebootResponse {
      get { return _rebootResponse; }
      set { _rebootResponse = value; }
    }
    private RebootResponse _rebootResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"set_datetime_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SetDatetimeResponse SetDatetimeResponse {
      get { return _setDatetimeResponse; }
      set { _setDatetimeResponse = value; }
    }
    private SetDatetimeResponse _setDatetimeResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"calibrate_touch_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public CalibrateTouchResponse CalibrateTouchResponse {
      get { return _calibrateTouchResponse; }
      set { _calibrateTouchResponse = value; }
    }
    private CalibrateTouchResponse _calibrateTouchResponse = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(19, IsRequired = false, Name=@"set_emulation_menu_card_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SetEmulationMenuCardResponse SetEmulationMenuCardResponse {
      get { return _setEmulationMenuCardResponse; }
      set { _setEmulationMenuCardResponse = value; }
    }
    private SetEmulationMenuCardResponse _setEmulationMenuCardResponse = null;

    /// <summary>
    /// Field 20 is the highest number used in Response. A new operation slot needs an unused number
    /// such as 21, because reusing a number would make old payloads decode into the wrong property.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"set_emulation_beltprinter_image_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SetEmulationBeltprinterImageResponse SetEmulationBeltprinterImageResponse {
      get { return _setEmulationBeltprinterImageResponse; }
      set { _setEmulationBeltprinterImageResponse = value; }
    }
    private SetEmulationBeltprinterImageResponse _setEmulationBeltprinterImageResponse = null;
    /// <summary>
    /// Lets protobuf-net fetch the extension store. With createIfMissing false it returns the
    /// current object, which may be null. With true it allocates one through the ref parameter, so
    /// the same store is reused for the rest of the instance's life.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Has no fields, so a default instance serializes to zero bytes. The request is still meaningful
  /// because its presence as a nested field signals the operation, even with no payload.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetDeviceInfoRequest")]
  internal class GetDeviceInfoRequest : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Collects identity and version strings plus the device type for the device-info reply. Every
  /// property falls back to its initializer when absent from the payload.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetDeviceInfoResponse")]
  internal class GetDeviceInfoResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// A string equal to the declared default "" is omitted when writing, and an absent field reads
    /// back as "". A reader therefore cannot tell an empty device name from one that was never
    /// sent.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"device_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string DeviceName {
      get { return _deviceName; }
      set { _deviceName = value; }
    }
    private string _deviceName = "";

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"fenvivia_release_version", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string FenviviaReleaseVersion {
      get { return _fenviviaReleaseVersion; }
      set { _fenviviaReleaseVersion = value; }
    }
    private string _fenviviaReleaseVersion = "";

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"fingerprint", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Fingerprint {
      get { return _fingerprint; }
      set { _fingerprint = value; }
    }
    private string _fingerprint = "";

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"system_center_agent_version", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string SystemCenterAgentVersion {
      get { return _systemCenterAgentVersion; }
      set { _systemCenterAgentVersion = value; }
    }
    private string _systemCenterAgentVersion = "";

    /// <summary>
    /// The enum is written as a varint of its underlying value. A value equal to STANDARD is
    /// omitted, so a reply about a STANDARD device carries no field 5 at all. The camel-case Name
    /// differs from its neighbours, but the binary encoding uses only the number 5.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(global::Com.Fenvivia.Danube.Systemcenteragent.Protobuf.DeviceType.STANDARD), global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"deviceType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public DeviceType DeviceType {
      get { return _deviceType; }
      set { _deviceType = value; }
    }
    private DeviceType _deviceType = DeviceType.STANDARD;

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"serial_number", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string SerialNumber {
      get { return _serialNumber; }
      set { _serialNumber = value; }
    }
    private string _serialNumber = "";
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetNetworkSettingsRequest")]
  internal class GetNetworkSettingsRequest : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Pairs the cradle network settings with a separate service address string. Its field numbers
  /// and types match SetNetworkSettingsRequest, so bytes written from one class decode field for
  /// field into the other.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetNetworkSettingsResponse")]
  internal class GetNetworkSettingsResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// Stays null when the payload lacks field 1, so callers must check for null before reading the
    /// nested address fields.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"cradle_network_settings", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public NetworkSettings CradleNetworkSettings {
      get { return _cradleNetworkSettings; }
      set { _cradleNetworkSettings = value; }
    }
    private NetworkSettings _cradleNetworkSettings = null;

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"system_center_service_ip", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string SystemCenterServiceIp {
      get { return _systemCenterServiceIp; }
      set { _systemCenterServiceIp = value; }
    }
    private string _systemCenterServiceIp = "";
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Holds one interface's addressing as plain strings. No format or consistency check happens
  /// here, so invalid address text passes through serialization unchanged.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"NetworkSettings")]
  internal class NetworkSettings : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// Defaults to IPv6 in both the attribute and the initializer, so an IPv6 setting is never
    /// written and a missing field reads back as IPv6. If the two defaults ever differed, an
    /// omitted value would come back as the initializer's value instead.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(global::Com.Fenvivia.Danube.Systemcenteragent.Protobuf.IPVersion.IPv6), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"ip_version", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public IPVersion IpVersion {
      get { return _ipVersion; }
      set { _ipVersion = value; }
    }
    private IPVersion _ipVersion = IPVersion.IPv6;

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"ipv4_address", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Ipv4Address {
      get { return _ipv4Address; }
      set { _ipv4Address = value; }
    }
    private string _ipv4Address = "";

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"subnet_mask", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string SubnetMask {
      get { return _subnetMask; }
      set { _subnetMask = value; }
    }
    private string _subnetMask = "";

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"default_gateway", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string DefaultGateway {
      get { return _defaultGateway; }
      set { _defaultGateway = value; }
    }
    private string _defaultGateway = "";
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Carries the desired cradle settings and service address. Leaving CradleNetworkSettings null
  /// omits field 1, so the receiver sees no nested settings rather than an empty set.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SetNetworkSettingsRequest")]
  internal class SetNetworkSettingsRequest : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"cradle_network_settings", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public NetworkSettings CradleNetworkSettings {
      get { return _cradleNetworkSettings; }
      set { _cradleNetworkSettings = value; }
    }
    private NetworkSettings _cradleNetworkSettings = null;

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"system_center_service_ip", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string SystemCenterServiceIp {
      get { return _systemCenterServiceIp; }
      set { _systemCenterServiceIp = value; }
    }
    private string _systemCenterServiceIp = "";
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Wraps only a Result. A null Result writes nothing, so an empty reply and a missing outcome
  /// look the same on the wire.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SetNetworkSettingsResponse")]
  internal class SetNetworkSettingsResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Result Result {
      get { return _result; }
      set { _result = value; }
    }
    private Result _result = null;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Acts as the shared outcome record for operations that change state. A success with Error false
  /// and ErrorText empty matches both defaults and therefore serializes to zero bytes.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Result")]
  internal class Result : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// A bool is written as a one-byte varint only when true, because false equals the declared
    /// default and is skipped.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(default(bool)), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"error", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool Error {
      get { return _error; }
      set { _error = value; }
    }
    private bool _error = false;

    /// <summary>
    /// Independent of Error in this class. A message may carry text with Error false, or Error true
    /// with empty text, and nothing here rejects either combination.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"error_text", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string ErrorText {
      get { return _errorText; }
      set { _errorText = value; }
    }
    private string _errorText = "";
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Like the other empty requests, this has no payload and serializes to zero bytes when it has no
  /// extension data.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetDeviceSettingsRequest")]
  internal class GetDeviceSettingsRequest : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Mirrors SetNetworkSettingsResponse with the same single Result at field 1, so both replies
  /// have identical wire layouts.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SetDeviceSettingsResponse")]
  internal class SetDeviceSettingsResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Result Result {
      get { return _result; }
      set { _result = value; }
    }
    private Result _result = null;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Combines a single threshold with a list of individual levels. The class does not relate the
  /// two, for example by checking that the listed levels lie above the minimum.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"LoggingSettings")]
  internal class LoggingSettings : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// Encoded as a plain varint, so zero is omitted as the default. A negative level such as -1
    /// takes ten bytes, because the two's-complement value is sign-extended to 64 bits.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(default(int)), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"minimum_log_level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int MinimumLogLevel {
      get { return _minimumLogLevel; }
      set { _minimumLogLevel = value; }
    }
    private int _minimumLogLevel = default(int);

    /// <summary>
    /// Has no setter. protobuf-net adds decoded elements to the existing list, so deserializing
    /// into an instance that already holds values appends rather than replaces. Without IsPacked,
    /// each element is written with its own field tag.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, Name=@"log_levels", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> LogLevels {
      get { return _logLevels; }
    }
    private readonly global::System.Collections.Generic.List<int> _logLevels = new global::System.Collections.Generic.List<int>();
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Groups radio channel selection, a Wi-Fi switch with its nested settings, and a regulatory
  /// region into one message.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"RadioSettings")]
  internal class RadioSettings : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// Readonly and never null, so callers can add channels directly. An empty list writes no field
    /// 2 entries and reads back as empty, not null.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, Name=@"radio_channel", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> RadioChannel {
      get { return _radioChannel; }
    }
    private readonly global::System.Collections.Generic.List<int> _radioChannel = new global::System.Collections.Generic.List<int>();

    /// <summary>
    /// Stored separately from Wifi. Setting it true does not create a WifiSettings instance, and a
    /// non-null Wifi does not imply this flag is true.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(default(bool)), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"wifi_enabled", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool WifiEnabled {
      get { return _wifiEnabled; }
      set { _wifiEnabled = value; }
    }
    private bool _wifiEnabled = false;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"wifi", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public WifiSettings Wifi {
      get { return _wifi; }
      set { _wifi = value; }
    }
    private WifiSettings _wifi = null;

    /// <summary>
    /// REGIONUS is both the attribute default and the initializer, so that region is never written
    /// and any payload lacking field 4 decodes as REGIONUS.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(global::Com.Fenvivia.Danube.Systemcenteragent.Protobuf.RadioRegion.REGIONUS), global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"radio_region", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public RadioRegion RadioRegion {
      get { return _radioRegion; }
      set { _radioRegion = value; }
    }
    private RadioRegion _radioRegion = RadioRegion.REGIONUS;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Declares no fields, so any Wi-Fi data arriving on the wire is kept only in the extension
  /// object and is re-emitted on write.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"WifiSettings")]
  internal class WifiSettings : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// Uses field numbers 1 and 3 only. An incoming field 2 matches no property, so it is kept in the
  /// extension object rather than lost.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"AcceleratorSettings")]
  internal class AcceleratorSettings : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// Unlike most flags here, this one defaults to true. Only false is written, as field 1 with
    /// value 0. A payload without field 1 therefore turns standby on, and clearing it requires
    /// sending false explicitly.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(true), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"standby_enabled", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool StandbyEnabled {
      get { return _standbyEnabled; }
      set { _standbyEnabled = value; }
    }
    private bool _standbyEnabled = true;

    /// <summary>
    /// Defaults to false, so only true is sent. Together with StandbyEnabled, a default instance
    /// serializes to zero bytes.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(default(bool)), global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"landscape_enabled", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool LandscapeEnabled {
      get { return _landscapeEnabled; }
      set { _landscapeEnabled = value; }
    }
    private bool _landscapeEnabled = false;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
