namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    /// <summary>
    /// Single-byte router commands that assign a router; they leave the network inspection running.
    /// Values beside the router sub commands (TelegramType0.RouterSubCommand) and the requests 0x84 to 0x8E.
    /// </summary>
    internal enum RouterCmdDataType0 : byte
    {
        ASSIGN_ROUTER = 0x90,
        ASSIGN_ROUTER_MODE1 = 0x91
    }
}
