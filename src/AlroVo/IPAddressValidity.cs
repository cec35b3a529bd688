/*
 * Lists the possible results of checking an IP address: accepted, malformed, equal to the network
 * or broadcast address, or reserved.
 */
namespace AlroVo
{
    internal enum IPAddressValidity
    {
        Okay,
        InvalidIPAddress,
        EqualsNetworkAddress,
        EqualsBroadcastAddress,
        IsReservedAddress,
    }
}
