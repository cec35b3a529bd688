/*
 * The declaration order puts CT700 before CT500, so the values are Unknown 0, CT300 1, CT700 2 and
 * CT500 3.
 */
namespace UseRadPCInterfaceNamespace
{
    // official names
    internal enum ColumbusType
    {
        Unknown,
        CT300,
        CT700,
        CT500
    }
}
