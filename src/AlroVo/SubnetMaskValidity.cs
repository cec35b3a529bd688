/*
 * Lists the possible results of checking a subnet mask; a malformed IP address is reported
 * separately from a bad mask.
 */
namespace AlroVo
{
    internal enum SubnetMaskValidity
    {
        Okay,
        InvalidIPAddress,
        InvalidSubnetMask,
    }
}
