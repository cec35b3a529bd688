/*
 * Builds display names for the handheld devices wrapped in the `_device` field. `Name` picks a
 * localized name from the device type. For some types it then checks hardware features on the
 * concrete device class to choose the variant. `NameAsText` returns the raw enum name instead.
 */
namespace Galvonia.DordaDex.GUI
{
  public class GuiMobileDevice : GuiDevice
  {
    public GuiMobileDevice(EldaTor.DeviceHandheld device)
    {
      _device = device;
    }

    /// <summary>
    /// Cases LEO_2 and MAX use `HasBluetooth` to choose the plus variant. The HERMES case casts to
    /// `EldaTor.DeviceHermes`, so a device reporting that type must be of that class or the cast
    /// throws.
    /// </summary>
    public string Name
    {
      get
      {
        string s = string.Empty;

        switch (_device.Devicetype)
        {
          case EldaTor.Device.DeviceType.DON:
             s = ResourcesLocalized.DON;
            break;

          case EldaTor.Device.DeviceType.LEO:
            s = ResourcesLocalized.LEO;
            break;
          case EldaTor.Device.DeviceType.LEO_2:

            if (((EldaTor.DeviceHandheld)_device).HasBluetooth)
              s = ResourcesLocalized.LEO2PLUS;
            else
              s = ResourcesLocalized.LEO2;
            
            break;
          case EldaTor.Device.DeviceType.MAX:
            if (((EldaTor.DeviceHandheld)_device).HasBluetooth)
              s = ResourcesLocalized.MAX2PLUS;
            else
              s = ResourcesLocalized.MAX2;

            break;
          case EldaTor.Device.DeviceType.HERMES:
            if (((EldaTor.DeviceHermes)_device).IsSolPlus)
              s = ResourcesLocalized.SOLPlus;
            else
              s = ResourcesLocalized.SOL;


            // Feature tags are appended in a fixed order, each with a leading space, e.g. `SOLPlus
            // + " " + MSR + " " + NFC` when both features are present.
            if (((EldaTor.DeviceHermes)_device).IsMSRAvailable)
              s += " " + ResourcesLocalized.MSR;
            if (((EldaTor.DeviceHermes)_device).IsNFCAvailable)
              s += " " + ResourcesLocalized.NFC;

            
            break;
          case EldaTor.Device.DeviceType.OMT:
            s = ResourcesLocalized.OMT;
            break;
          case EldaTor.Device.DeviceType.RF_PRINTERSTATION:
            return ResourcesLocalized.RFPrinterstation;
          // An unmapped type shows its enum name between question marks, e.g. `"?OMB?"`.
          default:
            s = "?" + _device.Devicetype.ToString() + "?";
            break;
        }

        return s;
      }
    }

    /// <summary>
    /// Returns the unlocalized enum name, unlike `Name`.
    /// </summary>
    public override string NameAsText
    {
      get
      {
        return _device.Devicetype.ToString();
      }
    }
  }
}
