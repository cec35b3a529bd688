/*
 * Wraps a network device for the GUI, exposing its license key, image, radio channel and display
 * name. Members that need router data cast `_device` to `EldaTor.DeviceRouter` and forward to it.
 * `NameAsText` builds on the static `NameText` overloads, which map device-type enums to localized
 * names, and then refines the result for routers. The `Channel` setter and the `Image` getter can
 * show message boxes, so both expect to run on the UI thread.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
  public class GuiNetworkDevice : GuiDevice
  {
    public GuiNetworkDevice(EldaTor.DeviceRouter device)
    {
      _device = device;
    }
    public bool isValidLicenseKey(string licensekey)
    {
      return ((EldaTor.DeviceRouter)_device).isValidLicenseKey(licensekey);
    }

    /// <summary>
    /// Passes the raw key bytes straight through to the router in both directions.
    /// </summary>
    public byte[] LicenseKey
    {
      get { return ((EldaTor.DeviceRouter)_device).LicenseKey; }
      set { ((EldaTor.DeviceRouter)_device).LicenseKey = value; }
    }

    /// <summary>
    /// A null device yields the unknown image. For ROUTER, nine router types share the generic
    /// router image: Normal, plus the Router2 and P1230 full, single, light and undetected modes.
    /// N3000 and the two Columbus modes each have their own image.
    /// </summary>
    public Image Image
    {
      get
      {
        if (_device != null)
        {
          switch (_device.Devicetype)
          {
            case EldaTor.Device.DeviceType.OMT:
              return Resources.omt;

            case EldaTor.Device.DeviceType.ROUTER:
              EldaTor.DeviceRouter Router = (EldaTor.DeviceRouter)_device;
              if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Normal ||
                  Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2FullMode ||
                  Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2SingleMode ||
                  Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2LightMode ||
                  Router.RouterType == EldaTor.DeviceRouter.RouterTypes.RouterP1230FullMode ||
                  Router.RouterType == EldaTor.DeviceRouter.RouterTypes.RouterP1230SingleMode ||
                  Router.RouterType == EldaTor.DeviceRouter.RouterTypes.RouterP1230LightMode ||
                  Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2UndetectedMode ||
                  Router.RouterType == EldaTor.DeviceRouter.RouterTypes.RouterP1230UndetectedMode)
                return Resources.Router;

              else if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2N3000)
                return Resources.N3000;
              else if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.ColumbusSingleMode)
                return Resources.Columbus_Single_mode;
              else if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.ColumbusRoutingMode)
                return Resources.Columbus_Routing_mode;
              else
              {
                // Any other router type shows a message and calls `Application.Exit`. The getter
                // still returns null to its caller, so callers must tolerate a null image.
                MessageBox.Show(ResourcesLocalized.columbus_router_undefined);
                Application.Exit();
                return null;
              }

            // OMB, OMB_2 and OMB_SLAVE all share the same image.
            case EldaTor.Device.DeviceType.OMB:
              return Resources.omb;

            case EldaTor.Device.DeviceType.OMB_2:
              return Resources.omb;
            case EldaTor.Device.DeviceType.OMB_SLAVE:
               return Resources.omb;

            default:
              return Resources.unknown;
          }
        }
        return Resources.unknown;
      }
    }

    /// <summary>
    /// These read-only members only forward to the router object.
    /// </summary>
    public string InternalId { get { return ((EldaTor.DeviceRouter)_device).InternalId; } }

    public int MaxNumberOfChildDevices { get { return ((EldaTor.DeviceRouter)_device).MaxNumberOfChildDevices; } }

    public bool DemoMode { get { return( (EldaTor.DeviceRouter)_device).isDemoMode(); } }

    public int DemoTime { get { return ((EldaTor.DeviceRouter)_device).DemoTime; } }

    public int Channel
    {
      get { return ((EldaTor.DeviceRouter)_device).Channel; }
      set
      {
        // Channel 0 is rejected with an information box, and the stored channel keeps its previous
        // value.
        if (value == 0)
        {
          MessageBox.Show(ResourcesLocalized.cannot_send_to_channel_0, ResourcesLocalized.information,
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Information);
          return;
        }
        // Assigning the current channel does nothing and shows no prompt.
        if (value != ((EldaTor.DeviceRouter)_device).Channel)
        {
          // A channel that `EldaTor.Channel` reports as not allowed in the European Union needs
          // the user to press OK. Cancel leaves the channel unchanged.
          EldaTor.Channel chan = new EldaTor.Channel(value);
          if (!chan.ChannelAllowedWithinEuropeanUnion)
          {
            DialogResult dr = MessageBox.Show(ResourcesLocalized.channelwarning,
                                              ResourcesLocalized.warning,
                                              MessageBoxButtons.OKCancel,
                                              MessageBoxIcon.Exclamation);
            if (dr != DialogResult.OK)
            {
              return;
            }
          }

          ((EldaTor.DeviceRouter)_device).Channel = value;
        }
      }
    }

    /// <summary>
    /// Starts from the generic `NameText` result and replaces it for routers. The checks run in
    /// order Columbus, then N3000, then Router2, then P1230, so a router matching several uses the
    /// first. For example, a Columbus C700R gives `COLUMBUS_700R + " / " + ROUTER2 + " " +
    /// router_mode_light`.
    /// </summary>
    public override string NameAsText
    {
      get 
      {
        EldaTor.DeviceTerminal.BusTypes bt = EldaTor.DeviceTerminal.BusTypes.Unknown;
        // Only OMT devices supply a bus type, and they must be an `EldaTor.DeviceTerminal` for
        // this cast to succeed.
        if (this._device.Devicetype == EldaTor.Device.DeviceType.OMT)
          bt = ((EldaTor.DeviceTerminal)this._device).BusType;

        string sNameOfDevice = NameText(this._device.Devicetype, bt);
        if (this._device.Devicetype == EldaTor.Device.DeviceType.ROUTER)
        {
          EldaTor.DeviceRouter Router = (EldaTor.DeviceRouter)_device;
          if (Router.IsColumbus)
          {
            // A Columbus type outside these four cases keeps the generic router name.
            switch (Router.ColumbusType)
            {
              case EldaTor.Columbus.ColumbusType.C300:
                sNameOfDevice = ResourcesLocalized.COLUMBUS_300;
                break;

              case EldaTor.Columbus.ColumbusType.C500:
                sNameOfDevice = ResourcesLocalized.COLUMBUS_500 + " / " + ResourcesLocalized.ROUTER2 + " " + ResourcesLocalized.router_mode_single;
                break;

              case EldaTor.Columbus.ColumbusType.C700:
                sNameOfDevice = ResourcesLocalized.COLUMBUS_700 + " / " + ResourcesLocalized.ROUTER2 + " " + ResourcesLocalized.router_mode_single;
                break;

              case EldaTor.Columbus.ColumbusType.C700R:
                sNameOfDevice = ResourcesLocalized.COLUMBUS_700R + " / " + ResourcesLocalized.ROUTER2 + " " + ResourcesLocalized.router_mode_light;
                break;
            }
          }
          else if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2N3000)
          {
            sNameOfDevice = ResourcesLocalized.ROUTER_N3000;
          }
          else if (Router.IsRouter2)
          {
            // Full mode gets no suffix; only light and single modes append a mode word.
            sNameOfDevice = ResourcesLocalized.ROUTER2;

            if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2LightMode)
              sNameOfDevice += " " + ResourcesLocalized.router_mode_light;
            else if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2SingleMode)
              sNameOfDevice += " " + ResourcesLocalized.router_mode_single;

            // Only in test mode does an undetected mode append a question mark.
            if (EldaTor.EldaTor.TestMode)
            {
              if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.Router2UndetectedMode)
                sNameOfDevice += "?";
            }
          }
          else if (Router.IsRouterP1230)
          {
            sNameOfDevice = ResourcesLocalized.ROUTER_P1230;

            if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.RouterP1230LightMode)
              sNameOfDevice += " " + ResourcesLocalized.router_mode_light;
            else if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.RouterP1230SingleMode)
              sNameOfDevice += " " + ResourcesLocalized.router_mode_single;

            if (EldaTor.EldaTor.TestMode)
            {
              if (Router.RouterType == EldaTor.DeviceRouter.RouterTypes.RouterP1230UndetectedMode)
                sNameOfDevice += "?";
            }
          }


          // In test mode, Router2, P1230 and unusable routers also append hardware function and
          // version with no space before them. For example, function 3 and version 2 give
          // `"(3,2)"`.
          if (EldaTor.EldaTor.TestMode)
          {
            if (Router.IsRouter2 || Router.IsRouterP1230 || (Router.Status == EldaTor.Device.Stati.unusable))
               sNameOfDevice += "(" + Router.HardwareFunction + "," + Router.HardwareVersion + ")";

          }
        }
        return sNameOfDevice;
      }
    }

    /// <summary>
    /// Delegates with an Unknown bus type, so an OMT device gets the plain OMT name.
    /// </summary>
    public static string NameText(EldaTor.Device.DeviceType devType)
    {
      return NameText(devType, EldaTor.DeviceTerminal.BusTypes.Unknown);
    }

    /// <summary>
    /// Maps firmware network-device types to names. Any value not listed here falls through to the
    /// unknown text.
    /// </summary>
    public static string NameText(AlroVo.FWNetworkDeviceType deviceType)
    {
      switch (deviceType)
      {
        case AlroVo.FWNetworkDeviceType.Columbus:
          return ResourcesLocalized.COLUMBUS;

        case AlroVo.FWNetworkDeviceType.Router:
          return ResourcesLocalized.ROUTER;

        case AlroVo.FWNetworkDeviceType.Router2:
          return ResourcesLocalized.ROUTER2;

        case AlroVo.FWNetworkDeviceType.OMB:
          return ResourcesLocalized.OMB;

        case AlroVo.FWNetworkDeviceType.OMB2:
          return ResourcesLocalized.OMB_2;
        case AlroVo.FWNetworkDeviceType.OMB3:
          return ResourcesLocalized.OMB_3;
      }

      return ResourcesLocalized.unknown;
    }

    /// <summary>
    /// Bus type matters only for OMT, where Master and Slave get their own names. Any other
    /// unlisted type is shown as its enum name between question marks, e.g. `"?DON?"`.
    /// </summary>
    public static string NameText(EldaTor.Device.DeviceType devType, EldaTor.DeviceTerminal.BusTypes busType)
    {
      switch ( devType )
      {
        case EldaTor.Device.DeviceType.ROUTER:
          return ResourcesLocalized.ROUTER;
        case EldaTor.Device.DeviceType.OMB:
          return ResourcesLocalized.OMB;
        case EldaTor.Device.DeviceType.OMB_SLAVE:
          return ResourcesLocalized.OMB_SLAVE;
        case EldaTor.Device.DeviceType.OMB_2:
          return ResourcesLocalized.OMB_2;
        case EldaTor.Device.DeviceType.OMB_3:
          return ResourcesLocalized.OMB_3;

        case EldaTor.Device.DeviceType.OMT:
          if (busType == EldaTor.DeviceTerminal.BusTypes.Master)
            return ResourcesLocalized.OMT_MASTER;

          if (busType == EldaTor.DeviceTerminal.BusTypes.Slave)
            return ResourcesLocalized.OMT_SLAVE;

          return ResourcesLocalized.OMT;
         
        default:
          return "?" + devType.ToString() + "?";
      }
    }

  }

}
