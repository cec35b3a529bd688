/*
 * Pin levels low and high, valued 40 and 41 rather than 0 and 1.
 */
namespace UseRadPCInterfaceNamespace
{
    internal enum PIN_STATE
    {
        PIN_STATE_LOW = 40,
        PIN_STATE_HIGH = 41,
    }
}
