namespace Com.Fenvivia.Danube.Systemcenteragent.Protobuf {
  // The enums, the replies the Response envelope names and the requests RubiconApiModel sends.
  // Field numbers and enum values were chosen here (the device's own are not known); the Rubicon
  // stand-in (stubs/Rubicon) links these files, so both sides use the same ones.

  [global::ProtoBuf.ProtoContract(Name=@"DeviceType")]
  internal enum DeviceType {
    [global::ProtoBuf.ProtoEnum(Name=@"STANDARD", Value=0)]
    STANDARD = 0
  }

  [global::ProtoBuf.ProtoContract(Name=@"IPVersion")]
  internal enum IPVersion {
    [global::ProtoBuf.ProtoEnum(Name=@"IPv6", Value=0)]
    IPv6 = 0
  }

  [global::ProtoBuf.ProtoContract(Name=@"RadioRegion")]
  internal enum RadioRegion {
    [global::ProtoBuf.ProtoEnum(Name=@"REGIONUS", Value=0)]
    REGIONUS = 0
  }

  [global::ProtoBuf.ProtoContract(Name=@"DeviceMode")]
  internal enum DeviceMode {
    [global::ProtoBuf.ProtoEnum(Name=@"DANUBE", Value=0)]
    DANUBE = 0
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"DisplaySettings")]
  internal class DisplaySettings : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"VolumeVibrationSettings")]
  internal class VolumeVibrationSettings : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetAppsResponse")]
  internal class GetAppsResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"InstallAppResponse")]
  internal class InstallAppResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"UninstallAppResponse")]
  internal class UninstallAppResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetAppSettingsResponse")]
  internal class GetAppSettingsResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"RetrieveFileResponse")]
  internal class RetrieveFileResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"DeleteFileResponse")]
  internal class DeleteFileResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FileInfoResponse")]
  internal class FileInfoResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ScreenshotResponse")]
  internal class ScreenshotResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"RebootResponse")]
  internal class RebootResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SetDatetimeResponse")]
  internal class SetDatetimeResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CalibrateTouchResponse")]
  internal class CalibrateTouchResponse : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"InstallFirmwareResponse")]
  internal class InstallFirmwareResponse : global::ProtoBuf.IExtensible {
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

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SendFileResponse")]
  internal class SendFileResponse : global::ProtoBuf.IExtensible {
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

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SetEmulationMenuCardResponse")]
  internal class SetEmulationMenuCardResponse : global::ProtoBuf.IExtensible {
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

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SetEmulationBeltprinterImageResponse")]
  internal class SetEmulationBeltprinterImageResponse : global::ProtoBuf.IExtensible {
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
  /// The envelope for every request, numbered like the Response envelope; the receiver finds the
  /// request by which property is non-null.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Request")]
  internal class Request : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"get_device_info_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public GetDeviceInfoRequest GetDeviceInfoRequest {
      get { return _getDeviceInfoRequest; }
      set { _getDeviceInfoRequest = value; }
    }
    private GetDeviceInfoRequest _getDeviceInfoRequest = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"install_firmware_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public InstallFirmwareRequest InstallFirmwareRequest {
      get { return _installFirmwareRequest; }
      set { _installFirmwareRequest = value; }
    }
    private InstallFirmwareRequest _installFirmwareRequest = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"send_file_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SendFileRequest SendFileRequest {
      get { return _sendFileRequest; }
      set { _sendFileRequest = value; }
    }
    private SendFileRequest _sendFileRequest = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(19, IsRequired = false, Name=@"set_emulation_menu_card_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SetEmulationMenuCardRequest SetEmulationMenuCardRequest {
      get { return _setEmulationMenuCardRequest; }
      set { _setEmulationMenuCardRequest = value; }
    }
    private SetEmulationMenuCardRequest _setEmulationMenuCardRequest = null;

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"set_emulation_beltprinter_image_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public SetEmulationBeltprinterImageRequest SetEmulationBeltprinterImageRequest {
      get { return _setEmulationBeltprinterImageRequest; }
      set { _setEmulationBeltprinterImageRequest = value; }
    }
    private SetEmulationBeltprinterImageRequest _setEmulationBeltprinterImageRequest = null;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"InstallFirmwareRequest")]
  internal class InstallFirmwareRequest : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"path", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Path {
      get { return _path; }
      set { _path = value; }
    }
    private string _path = "";
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>
  /// One part of a file: Data is written at Offset of the file at Path; offset 0 starts the file
  /// anew. Each part is answered by a SendFileResponse.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SendFileRequest")]
  internal class SendFileRequest : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"path", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Path {
      get { return _path; }
      set { _path = value; }
    }
    private string _path = "";

    [global::System.ComponentModel.DefaultValue(default(long)), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"offset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long Offset {
      get { return _offset; }
      set { _offset = value; }
    }
    private long _offset = default(long);

    [global::System.ComponentModel.DefaultValue(null), global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"data", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public byte[] Data {
      get { return _data; }
      set { _data = value; }
    }
    private byte[] _data = null;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SetEmulationMenuCardRequest")]
  internal class SetEmulationMenuCardRequest : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"path", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Path {
      get { return _path; }
      set { _path = value; }
    }
    private string _path = "";
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SetEmulationBeltprinterImageRequest")]
  internal class SetEmulationBeltprinterImageRequest : global::ProtoBuf.IExtensible {
    private global::ProtoBuf.IExtension extensionObject;

    [global::System.ComponentModel.DefaultValue(""), global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"path", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Path {
      get { return _path; }
      set { _path = value; }
    }
    private string _path = "";

    [global::System.ComponentModel.DefaultValue(default(int)), global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"index", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Index {
      get { return _index; }
      set { _index = value; }
    }
    private int _index = default(int);
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
