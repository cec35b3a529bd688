/*
 * Holds the editable device settings, each exposed as a property whose attributes give a localized
 * display name, a category key and, for some, a TypeConverter. Values come either from a
 * HermesSetup through UpdateFromSetup or from built-in defaults, and both constructors then copy
 * them into the old* fields so IsChanged can report later edits. WriteToHermesSetup builds a new
 * HermesSetup from the current values, turning the formats back into setup strings.
 * IsValidSettings checks the static IP settings, and only when DHCP is off. Brightness at minimal
 * ambient light is held here as a percent but stored in the setup on a 0–255 scale.
 */
using System;
using System.Net;
using System.ComponentModel;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Every setting has a live field behind its property and an old* twin that holds the value
    /// from construction time.
    /// </summary>
    class SetupFormDeviceConfig
    {
        #region private constants

        /// <summary>
        /// Resource keys passed to CategoryLocalized to group the properties; the strings must
        /// match the localization entries, not the constant names.
        /// </summary>
        private const string DISPLAY_SETTINGS_CATEGORY    = "setup_category_display_settings"  ;
        private const string LOGGING_CATEGORY             = "setup_category_logging"           ;
        private const string RADIO_CATEGORY               = "setup_category_radio"             ;
        private const string IP_SETTIGNS_CATEGORY         = "setup_category_ip_settings"       ;
        private const string APP_SETTINGS_CATEGORY        = "setup_category_application_settings"  ;
        private const string TILL_FLIPP_CATEGORY          = "setup_category_standby_settings"  ;

        #endregion

        #region private helper members

        /// <summary>
        /// Pairs of current and snapshot values; RememberCurrentValues fills the old* fields and
        /// IsChanged compares each pair.
        /// </summary>
        private int brightnessTimeout                   ;
        private int oldBrightnessTimeout                ;
        private int powerOffTimeout                     ;
        private int oldPowerOffTimeout                  ;
        private int brightnessAtMinimalAmbientLigth     ;
        private int oldBrightnessAtMinimalAmbientLigth  ;
        private bool isLoggingEnabled                   ;
        private bool oldIsLoggingEnabled                ;
        private string channel                          ;
        private string oldChannel                       ;
        private bool isLoadBalancingEnabled             ;
        private bool oldIsLoadBalancingEnabled          ;
        private bool isDhcpEnabled                      ;
        private bool oldIsDhcpEnabled                   ;
        private string ipAddress                        ;
        private string oldIpAddress                     ;
        private string subnetMask                       ;
        private string oldSubnetMask                    ;
        private string gateway                          ;
        private string oldGateway                       ;
        private string hostname                         ;
        private string oldHostname                      ;
        private int port                                ;
        private int oldPort                             ;
        private string broadcastAddress                 ;
        private string oldBroadcastAddress              ;
        private bool isFlipScreen                       ;
        private bool oldIsFlipScreen                    ;
        private bool isStandbyHeadUp                    ;
        private bool oldIsStandbyHeadUp                 ;
        private bool isStandByHeadDown                  ;
        private bool oldIsStandByHeadDown               ;

        #endregion

        #region constructors

        /// <summary>
        /// Loads values from the setup and then takes the snapshot, so a freshly loaded config
        /// reports IsChanged as false; a malformed entry read with Parse makes this constructor
        /// throw.
        /// </summary>
        internal SetupFormDeviceConfig(HermesSetup hermesSetup)
        {
            UpdateFromSetup(hermesSetup);

            RememberCurrentValues();
        }

        /// <summary>
        /// Builds a config from fixed defaults, with DHCP on, port 25000, channel "11", standby
        /// head down set, and both timeouts 60.
        /// </summary>
        internal SetupFormDeviceConfig()
        {
            this.Hostname                     = "";
            this.IsDhcpEnabled                = true;
            this.IpAddress                    = "";
            this.SubnetMask                   = "";
            this.Port                         = 25000;
            this.Channel                      = "11";
            this.IsFlipScreen                 = false;
            this.IsStandbyHeadUp              = false;
            this.IsStandByHeadDown            = true;
            this.Gateway                      = "";
            this.BroadcastAddress             = "";
            this.IsLoadBalancingEnabled       = false;
            this.PowerOffTimeout              = 60;
            this.BrightnessTimeout            = 60;
            this.IsLoggingEnabled             = false;
            this.BrightnessAtMinimalAmbientLigth = 50;


            // Snapshot taken after the defaults are set, so the defaults themselves count as
            // unchanged.
            RememberCurrentValues();
        }

        #endregion

        #region construction helpers

        /// <summary>
        /// Overwrites every property from the setup but does not retake the snapshot, so calling it
        /// on an existing instance makes IsChanged compare the new values against the earlier ones.
        /// DHCP, port, the three tilt flags and both timeouts use bool.Parse or int.Parse and throw
        /// FormatException on a malformed entry, while load balancing and brightness fall back to
        /// false and 127.
        /// </summary>
        internal void UpdateFromSetup(HermesSetup hermesSetup)
        {
            this.Hostname                     = hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.Hostname);
            this.IsDhcpEnabled                = bool.Parse(hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.DHCP));
            this.IpAddress                    = hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.IpAddress);
            this.SubnetMask                   = hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.SubnetMask);
            this.Port                         = int.Parse(hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.Port));
            this.Channel                      = hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.Channels);
            this.IsFlipScreen                 = bool.Parse(hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.TiltFlipScreen));
            this.IsStandbyHeadUp              = bool.Parse(hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.TiltStandbyUp));
            this.IsStandByHeadDown            = bool.Parse(hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.TiltStandbyDown));
            this.Gateway                      = hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.Gateway);
            this.BroadcastAddress             = hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.BroadcastAddress);
            // A missing or unparsable entry reads as load balancing off instead of throwing.
            this.IsLoadBalancingEnabled       = TryParseBool (hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.LoadBalancingEnabled),false);
            this.PowerOffTimeout              = int .Parse (hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.TimeoutPwerOff));
            this.BrightnessTimeout            = int .Parse (hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.BrightnessTimeout));
            // Logging counts as enabled only when the entry is exactly "Debug"; "Error", any other
            // text or a differently cased "debug" reads as disabled.
            this.IsLoggingEnabled             = hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.LoggingEnabled) == "Debug";
            // Scales the raw 0–255 value to a rounded percent: the fallback 127 gives 127 / 255 *
            // 100 = 49.8, rounded to 50, and 255 gives 100.
            this.BrightnessAtMinimalAmbientLigth = (int)Math.Round(TryParseInt (hermesSetup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.BrightnessAtMinimalAmbientLight),127) / 255.0 * 100.0);
        }

        /// <summary>
        /// Returns defaultValue when value is null, empty or not a whole number in int range,
        /// instead of throwing like int.Parse.
        /// </summary>
        private static int TryParseInt(string value, int defaultValue)
        {
            int result;
            if (!int.TryParse(value, out result))
                result = defaultValue;
            return result;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case; null, empty or other text yields
        /// defaultValue.
        /// </summary>
        private static bool TryParseBool(string value, bool defaultValue)
        {
            bool result;
            if (!bool.TryParse(value, out result))
                result = defaultValue;
            return result;
        }

        /// <summary>
        /// Creates a fresh HermesSetup rather than changing the one read in, and leaves the old*
        /// snapshot alone, so IsChanged is unaffected by writing.
        /// </summary>
        internal HermesSetup WriteToHermesSetup()
        {
            HermesSetup hermesSetup = new HermesSetup();

            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.Hostname           , this.Hostname);
            // DHCP is written in lower case ("true"/"false"), while the other flags below use
            // bool.ToString ("True"/"False"); bool.Parse reads both forms back.
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.DHCP               , this.IsDhcpEnabled.ToString().ToLower());
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.IpAddress          , this.IpAddress);
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.SubnetMask         , this.SubnetMask);
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.Port               , this.Port.ToString());
            // Channel already holds a string, so the value written is the same text that was read
            // in or chosen through ChannelConverter.
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.Channels           , this.Channel.ToString());
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.TiltFlipScreen     , this.IsFlipScreen.ToString ());
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.TiltStandbyUp      , this.IsStandbyHeadUp.ToString ());
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.TiltStandbyDown    , this.IsStandByHeadDown.ToString());
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.Gateway            , this.Gateway);
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.BroadcastAddress   , this.BroadcastAddress);
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.LoadBalancingEnabled, this.IsLoadBalancingEnabled.ToString());
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.TimeoutPwerOff      , this.PowerOffTimeout.ToString ());
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.BrightnessTimeout   , this.BrightnessTimeout.ToString());
            // Logging is written as one of two levels, which UpdateFromSetup reads back as enabled
            // only for "Debug".
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.LoggingEnabled      , this.IsLoggingEnabled  ? "Debug" : "Error");
            // Converts the percent back to 0–255 with Math.Round, which rounds halves to even: 50
            // gives 255 * 0.5 = 127.5, rounded to 128, so a raw 127 read in is written back as
            // 128.
            int tmp = (int)Math .Round (255 * (this.BrightnessAtMinimalAmbientLigth / 100.0));
            hermesSetup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.BrightnessAtMinimalAmbientLight, tmp.ToString ());
            
            return hermesSetup;
        }

        /// <summary>
        /// Copies each of the sixteen current properties into its old* twin; in this class it runs
        /// only at the end of the constructors.
        /// </summary>
        private void RememberCurrentValues()
        {
            this.oldHostname                        = this.Hostname                        ;
            this.oldIsDhcpEnabled                   = this.IsDhcpEnabled                   ;
            this.oldIpAddress                       = this.IpAddress                       ;
            this.oldSubnetMask                      = this.SubnetMask                      ;
            this.oldPort                            = this.Port                            ;
            this.oldChannel                         = this.Channel                         ;
            this.oldGateway                         = this.Gateway                         ;
            this.oldIsFlipScreen                    = this.IsFlipScreen                    ;
            this.oldIsStandbyHeadUp                 = this.IsStandbyHeadUp                 ;
            this.oldIsStandByHeadDown               = this.IsStandByHeadDown               ;
            this.oldBroadcastAddress                = this.BroadcastAddress                ;
            this.oldIsLoadBalancingEnabled          = this.IsLoadBalancingEnabled          ;
            this.oldPowerOffTimeout                 = this.PowerOffTimeout                 ;
            this.oldBrightnessTimeout               = this.BrightnessTimeout               ;
            this.oldIsLoggingEnabled                = this.IsLoggingEnabled                ;
            this.oldBrightnessAtMinimalAmbientLigth = this.BrightnessAtMinimalAmbientLigth ;
        }

        /// <summary>
        /// True when any of the sixteen current values differs from its snapshot; strings are
        /// compared by value, so null and "" count as different.
        /// </summary>
        internal bool IsChanged
        {
            get
            {
                return !(   ( this.oldBrightnessTimeout                 == this.BrightnessTimeout                 )
                         && ( this.oldPowerOffTimeout                   == this.PowerOffTimeout                   )
                         && ( this.oldBrightnessAtMinimalAmbientLigth   == this.BrightnessAtMinimalAmbientLigth   )
                         && ( this.oldIsLoggingEnabled                  == this.IsLoggingEnabled                  )
                         && ( this.oldChannel                           == this.Channel                           )
                         && ( this.oldIsLoadBalancingEnabled            == this.IsLoadBalancingEnabled            )
                         && ( this.oldIsDhcpEnabled                     == this.IsDhcpEnabled                     )
                         && ( this.oldIpAddress                         == this.IpAddress                         )
                         && ( this.oldSubnetMask                        == this.SubnetMask                        )
                         && ( this.oldGateway                           == this.Gateway                           )
                         && ( this.oldHostname                          == this.Hostname                          )
                         && ( this.oldPort                              == this.Port                              )
                         && ( this.oldBroadcastAddress                  == this.BroadcastAddress                  )
                         && ( this.oldIsFlipScreen                      == this.IsFlipScreen                      )
                         && ( this.oldIsStandbyHeadUp                   == this.IsStandbyHeadUp                   )
                         && ( this.oldIsStandByHeadDown                 == this.IsStandByHeadDown                 )
                       );
            }
        }

        /// <summary>
        /// Validates only when DHCP is off: the subnet mask is checked first because the mask it
        /// parses is passed on to the IP address check. nrErrors ends between 0 and 2, and the
        /// result is true only when it is 0. With DHCP on this returns true with an empty message.
        /// Gateway and broadcast address are not checked here.
        /// </summary>
        internal bool IsValidSettings(out string errorMessage, out int nrErrors)
        {
            string tmpMessage;
            IPAddress netmask;
            nrErrors = 0;
            errorMessage = "";


            if (!this.IsDhcpEnabled)
            {
                bool netMaskOk = IPConverter.CheckValidtyOfSubnetMask(this.SubnetMask, out tmpMessage, out netmask);
                if (!netMaskOk)
                    nrErrors++;
                // The mask check's message is kept whether or not the check passed.
                errorMessage = tmpMessage;
                // Uses the mask parsed in the step above, as that check left it.
                bool ipAddressOk = IPConverter.CheckValidityOfIpAddress(this.IpAddress, netmask, out tmpMessage);
                if (!ipAddressOk)
                    nrErrors++;
                // The two messages are joined with a single space, so errorMessage holds both
                // texts in that order.
                errorMessage += " " + tmpMessage;
            }

            return (nrErrors == 0);
        }
        #endregion

        #region public properties

        [DisplayNameLocalized("setup_brightness_timeout")]
        [CategoryLocalized(DISPLAY_SETTINGS_CATEGORY)]
        public int BrightnessTimeout
        {
            get { return brightnessTimeout; }
            set { brightnessTimeout = value; }
        }

        [DisplayNameLocalized("setup_power_off")]
        [CategoryLocalized(DISPLAY_SETTINGS_CATEGORY)]
        public int PowerOffTimeout
        {
            get { return powerOffTimeout; }
            set { powerOffTimeout = value; }
        }

        /// <summary>
        /// Held as a 0–100 percent and shown through PercentConverter; the setup stores it on a
        /// 0–255 scale, converted on read and write.
        /// </summary>
        [DisplayNameLocalized("setup_brightness_at_minimal_ambient_light")]
        [CategoryLocalized(DISPLAY_SETTINGS_CATEGORY)]
        [TypeConverter (typeof(PercentConverter))]
        public int BrightnessAtMinimalAmbientLigth
        {
            get { return brightnessAtMinimalAmbientLigth; }
            set { brightnessAtMinimalAmbientLigth = value; }
        }

        [DisplayNameLocalized("setup_logging")]
        [CategoryLocalized(LOGGING_CATEGORY)]
        public bool IsLoggingEnabled
        {
            // The setup stores this flag as a logging level, not as a bool string.
            get { return isLoggingEnabled; }
            set { isLoggingEnabled = value; }
        }

        /// <summary>
        /// Kept as a string and passed through ChannelConverter; the default is "11".
        /// </summary>
        [DisplayNameLocalized("setup_channel")]
        [CategoryLocalized(RADIO_CATEGORY)]
        [TypeConverter(typeof(ChannelConverter))]
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        [DisplayNameLocalized("setup_load_balancing")]
        [CategoryLocalized(RADIO_CATEGORY)]
        public bool IsLoadBalancingEnabled
        {
            get { return isLoadBalancingEnabled; }
            set { isLoadBalancingEnabled = value; }
        }

        /// <summary>
        /// Turning DHCP off is what makes IsValidSettings check IpAddress and SubnetMask.
        /// </summary>
        [DisplayNameLocalized("setup_dhcp")]
        [CategoryLocalized(IP_SETTIGNS_CATEGORY)]
        public bool IsDhcpEnabled
        {
            get { return isDhcpEnabled; }
            set { isDhcpEnabled = value; }
        }

        /// <summary>
        /// Only validated, together with SubnetMask, when IsDhcpEnabled is false.
        /// </summary>
        [DisplayNameLocalized("setup_ip_address")]
        [CategoryLocalized(IP_SETTIGNS_CATEGORY)]
        [TypeConverter(typeof(IPConverter))]
        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        [DisplayNameLocalized("setup_subnet")]
        [CategoryLocalized(IP_SETTIGNS_CATEGORY)]
        [TypeConverter(typeof(IPConverter))]
        public string SubnetMask
        {
            get { return subnetMask; }
            set { subnetMask = value; }
        }

        /// <summary>
        /// Stored as entered; IsValidSettings does not check it.
        /// </summary>
        [DisplayNameLocalized("setup_ip_gateway")]
        [CategoryLocalized(IP_SETTIGNS_CATEGORY)]
        [TypeConverter(typeof(IPConverter))]
        public string Gateway
        {
            get { return gateway; }
            set { gateway = value; }
        }

        [DisplayNameLocalized("setup_hostname")]
        [CategoryLocalized(APP_SETTINGS_CATEGORY)]
        [TypeConverter(typeof(HostnameConverter))]
        public string Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }

        /// <summary>
        /// Held as an int and shown through PortConverter; the default is 25000 and it is written
        /// as a decimal string.
        /// </summary>
        [DisplayNameLocalized("setup_port")]
        [CategoryLocalized(APP_SETTINGS_CATEGORY)]
        [TypeConverter(typeof(PortConverter))]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Shown through IPConverter but not checked by IsValidSettings.
        /// </summary>
        [DisplayNameLocalized("setup_broadcast_address")]
        [CategoryLocalized(APP_SETTINGS_CATEGORY)]
        [TypeConverter(typeof(IPConverter))]
        public string BroadcastAddress
        {
            get { return broadcastAddress; }
            set { broadcastAddress = value; }
        }

        /// <summary>
        /// The three tilt flags below are written with bool.ToString and must read back as valid
        /// bool text, since UpdateFromSetup parses them strictly.
        /// </summary>
        [DisplayNameLocalized("setup_flip_screen")]
        [CategoryLocalized(TILL_FLIPP_CATEGORY)]
        public bool IsFlipScreen
        {
            get { return isFlipScreen; }
            set { isFlipScreen = value; }
        }

        [DisplayNameLocalized("setup_standby_head_up")]
        [CategoryLocalized(TILL_FLIPP_CATEGORY)]
        public bool IsStandbyHeadUp
        {
            get { return isStandbyHeadUp; }
            set { isStandbyHeadUp = value; }
        }

        /// <summary>
        /// Defaults to true, while IsStandbyHeadUp defaults to false.
        /// </summary>
        [DisplayNameLocalized("setup_standby_head_down")]
        [CategoryLocalized(TILL_FLIPP_CATEGORY)]
        public bool IsStandByHeadDown
        {
            get { return isStandByHeadDown; }
            set { isStandByHeadDown = value; }
        }
        #endregion
    }
}
