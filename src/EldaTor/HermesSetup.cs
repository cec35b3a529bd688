/*
 * Parses key=value setup text into an ordered list of SetupEntry lines and gives typed access to a
 * fixed set of known keys. The constructor keeps every line, including unknown ones. For each
 * HermesSetupEntryTypes value it records the index of the first line with that key, or -1.
 * GetSetupValue and SetSetupValue go through that index list. WriteToString writes all lines back
 * in their stored order, so unknown lines survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EldaTor
{
    public class HermesSetup
    {
        /// <summary>
        /// Integer values serve as indexes into solEntryTypes and solEntries, so the order must
        /// match both lists.
        /// </summary>
        public enum HermesSetupEntryTypes :int
        {
            IpAddress = 0,
            SubnetMask,
            DHCP,
            Hostname,
            Port,
            Channels,
            TiltFlipScreen,
            TiltStandbyDown,
            TiltStandbyUp,
            Gateway,
            BroadcastAddress,
            LoadBalancingEnabled,
            TimeoutPwerOff,
            BrightnessTimeout,
            LoggingEnabled,
            BrightnessAtMinimalAmbientLight
        }
        /// <summary>
        /// Keys are compared case-sensitively with the text before the first '='.
        /// </summary>
        const string keyIpAddress           = "ip-address";
        const string keySubnetMask          = "subnetmask";
        const string keyDHCP                = "DHCP";
        const string keyHostname            = "Hostname";
        const string keyPort                = "Port";
        const string keyChannels            = "channels";
        const string keyTiltFlipScreen      = "TiltFlipScreen";
        const string keyTiltStandbyDown     = "TiltStandbyDown";
        const string keyTiltStandbyUp       = "TiltStandbyUp";
        const string keyGateway             = "gateway";
        const string keyBroadcastAddress    = "BroadcastAddress";
        const string keyLoadBalancingEnabled = "LoadBalancing";
        const string keyTimeoutPowerOff     = "TimeoutPowerOff";
        const string keyBrightnessTimeout   = "TimeoutBacklight";
        const string keyLogLevel            = "LogLevel";
        const string keyBrightnessAtMinimalAmbientLight = "BrightnessInside";

        /// <summary>
        /// Every parsed line in file order, known or not.
        /// </summary>
        List<SetupEntry> lines              = new List<SetupEntry>();
        /// <summary>
        /// Must follow HermesSetupEntryTypes order, since SetSetupValue looks up the key by the
        /// enum's integer value.
        /// </summary>
        KeyValuePair<string, HermesSetupEntryTypes>[] solEntryTypes = new KeyValuePair<string, HermesSetupEntryTypes>[] {
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyIpAddress, HermesSetupEntryTypes.IpAddress),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keySubnetMask, HermesSetupEntryTypes.SubnetMask),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyDHCP, HermesSetupEntryTypes.DHCP),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyHostname, HermesSetupEntryTypes.Hostname),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyPort, HermesSetupEntryTypes.Port),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyChannels, HermesSetupEntryTypes.Channels),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyTiltFlipScreen, HermesSetupEntryTypes.TiltFlipScreen),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyTiltStandbyDown, HermesSetupEntryTypes.TiltStandbyDown),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyTiltStandbyUp, HermesSetupEntryTypes.TiltStandbyUp),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyGateway, HermesSetupEntryTypes.Gateway),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyBroadcastAddress, HermesSetupEntryTypes.BroadcastAddress),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyLoadBalancingEnabled, HermesSetupEntryTypes.LoadBalancingEnabled),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyTimeoutPowerOff, HermesSetupEntryTypes.TimeoutPwerOff),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyBrightnessTimeout, HermesSetupEntryTypes.BrightnessTimeout),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyLogLevel, HermesSetupEntryTypes.LoggingEnabled),
                                            new KeyValuePair<string, HermesSetupEntryTypes>(keyBrightnessAtMinimalAmbientLight, HermesSetupEntryTypes.BrightnessAtMinimalAmbientLight),
                                            };
        /// <summary>
        /// One pair per known type in enum order, holding a line index or -1 when the key is
        /// absent.
        /// </summary>
        List<KeyValuePair<HermesSetupEntryTypes, int>> solEntries = new List<KeyValuePair<HermesSetupEntryTypes, int>>();

        public HermesSetup()
            : this("")
        {
        }

        /// <summary>
        /// Split tries "\r\n" and "\n\r" before the single characters, so a two-character break
        /// gives one line and not an empty one between.
        /// </summary>
        public HermesSetup(string fileContents)
        {
            // read all lines
            List<string> subStrings = new List<string>(fileContents.Split(new string[] { "\r\n", "\n\r", "\r", "\n" }, StringSplitOptions.None));
            // Only trailing empty lines are dropped; empty lines in between become entries with an
            // empty key.
            for (int i = subStrings.Count - 1; i > -1; i--)
            {
                if (String.IsNullOrEmpty(subStrings[i]))
                    subStrings.RemoveAt(i);
                else
                    break;
            }
            int eqPos = -1;
            foreach (string s in subStrings)
            {
                string key = String.Empty;
                string value = null;
                eqPos = s.IndexOf("=");
                // With no '=', or '=' as the last character, the whole line becomes the key with a
                // null value, so "DHCP=" gets key "DHCP=" and does not match keyDHCP. Otherwise it
                // splits at the first '=', so "a=b=c" gives key "a" and value "b=c".
                if (eqPos < 0 || eqPos == s.Length - 1)
                {
                    key = s;
                }
                else
                {
                    key = s.Substring(0, eqPos);
                    value = s.Substring(eqPos + 1);
                }
                lines.Add(new SetupEntry(key, value));
            }

            // now all settings are initialized
            foreach (KeyValuePair<string, HermesSetupEntryTypes> solEntryPair in solEntryTypes)
            {
                bool removeLine = false;
                // For duplicate keys the first line wins; later duplicates are kept and written
                // out but cannot be reached by type.
                for (int i = 0; i < lines.Count; i++ )
                {
                    if (lines[i].Key == solEntryPair.Key)
                    {
                        removeLine = true;
                        solEntries.Add(new KeyValuePair<HermesSetupEntryTypes, int>(solEntryPair.Value, i));
                        break;
                    }
                }
                if (!removeLine) 
                    solEntries.Add(new KeyValuePair<HermesSetupEntryTypes, int>(solEntryPair.Value, -1));
            }
        }

        public List<SetupEntry> AllSettings
        {
            get { return lines; }
        }

        /// <summary>
        /// Returns empty for an absent key, and null for a key whose line had no value.
        /// </summary>
        public string GetSetupValue(HermesSetupEntryTypes entryType)
        {
            if (solEntries[(int)entryType].Value < 0)
                return String.Empty;

            return lines[solEntries[(int)entryType].Value].Value;
        }

        public void SetSetupValue(HermesSetupEntryTypes entryType, string value)
        {
            // An absent key is appended at the end and its index recorded, so later calls update
            // that line.
            if (solEntries[(int)entryType].Value < 0)
            {
                solEntries[(int)entryType] = new KeyValuePair<HermesSetupEntryTypes, int>(entryType, lines.Count);
                lines.Add(new SetupEntry(solEntryTypes[(int)entryType].Key, value));
            }
            else
                lines[solEntries[(int)entryType].Value].Value = value;
        }
        /// <summary>
        /// Each line is followed by "\n" whatever breaks the input used; with no lines the result
        /// is empty.
        /// </summary>
        public string WriteToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (SetupEntry setupPair in this.AllSettings)
                sb.Append(setupPair + "\n");
            return sb.ToString();
        }
    }

    public class SetupEntry
    {
        string key              = String.Empty;
        string value            = null;

        public SetupEntry(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
        public string Key
        {
            get { return key; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// A null or empty value writes the bare key, so setting "" and parsing again gives a null
        /// value.
        /// </summary>
        public override string ToString()
        {
            return key + (String.IsNullOrEmpty(value) ? "" : "=" + value);
        }
    }

}
