/*
 * Protobuf-net data contracts for reading and writing a device's settings: a get-settings response
 * and a set-settings request each carry one DeviceSettings object under field 1. DeviceSettings
 * holds a mode plus nested logging, radio, accelerator, display and volume/vibration groups and a
 * side-button flag. Each class implements IExtensible, so fields it does not declare are kept
 * rather than dropped.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::ProtoBuf;
namespace Com.Fenvivia.Danube.Systemcenteragent.Protobuf {

  #region Messages

  [global::System.Serializable]
  [global::ProtoBuf.ProtoContract(Name = @"GetDeviceSettingsResponse")]
  internal class GetDeviceSettingsResponse : pb::IExtensible {
    /// <summary>
    /// Stores fields read from the wire that this contract does not declare, so a read-then-write
    /// round trip passes them on unchanged.
    /// </summary>
    private pb::IExtension extensionObject;
    private DeviceSettings _settings = null;
    /// <summary>
    /// Tag 1 is the field's wire identity; a null Settings means the field is absent from the
    /// encoded message.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"settings", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public DeviceSettings Settings {
      get { return _settings; }
      set { _settings = value; }
    }

    /// <summary>
    /// Protobuf-net calls this to reach the unknown-field store, which is created only when
    /// createIfMissing is true.
    /// </summary>
    ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) { return ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::System.Serializable]
  [global::ProtoBuf.ProtoContract(Name = @"SetDeviceSettingsRequest")]
  internal class SetDeviceSettingsRequest : pb::IExtensible {
    private pb::IExtension extensionObject;
    private DeviceSettings _settings = null;
    /// <summary>
    /// Uses the same tag and type as the response, so a DeviceSettings read from one message can be
    /// sent back in the other.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"settings", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public DeviceSettings Settings {
      get { return _settings; }
      set { _settings = value; }
    }

    ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) { return ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  #endregion

  #region Entities

  [global::System.Serializable]
  [global::ProtoBuf.ProtoContract(Name = @"DeviceSettings")]
  internal class DeviceSettings : pb::IExtensible {
    private pb::IExtension extensionObject;
    /// <summary>
    /// The initializer must match the DefaultValue below: protobuf-net skips writing a value equal
    /// to DefaultValue, and a reader that finds no field 1 keeps whatever the constructor set.
    /// </summary>
    private DeviceMode _mode = DeviceMode.DANUBE;
    private LoggingSettings _logging = null;
    private RadioSettings _radio = null;
    private AcceleratorSettings _accelerator = null;
    private DisplaySettings _display = null;
    private VolumeVibrationSettings _volumeVibration = null;
    private bool _sideButtonsSwitched = false;
    [global::System.ComponentModel.DefaultValue(DeviceMode.DANUBE)]
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"mode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public DeviceMode Mode {
      get { return _mode; }
      set { _mode = value; }
    }
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"logging", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public LoggingSettings Logging {
      get { return _logging; }
      set { _logging = value; }
    }
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"radio", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public RadioSettings Radio {
      get { return _radio; }
      set { _radio = value; }
    }
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"accelerator", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public AcceleratorSettings Accelerator {
      get { return _accelerator; }
      set { _accelerator = value; }
    }
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"display", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public DisplaySettings Display {
      get { return _display; }
      set { _display = value; }
    }
    /// <summary>
    /// The proto name keeps the underscore form; the C# name is only local.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"volume_vibration", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public VolumeVibrationSettings VolumeVibration {
      get { return _volumeVibration; }
      set { _volumeVibration = value; }
    }
    /// <summary>
    /// False equals the declared default, so it is never written and an absent field decodes as
    /// false.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"side_buttons_switched", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(false)]
    public bool SideButtonsSwitched {
      get { return _sideButtonsSwitched; }
      set { _sideButtonsSwitched = value; }
    }

    /// <summary>
    /// Keeps unknown DeviceSettings fields, for example groups added by a newer peer, across a
    /// decode and re-encode.
    /// </summary>
    ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) { return ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  #endregion

}

#endregion Designer generated code
