/*
 * Firmware network device kinds, numbered zero through seven in declaration order.
 */
namespace AlroVo
{
    public enum FWNetworkDeviceType
    {
        OMB = 0,
        OMB2 = 1,
        OMB3 = 2,
        Router = 3,
        Router2 = 4,
        OMT_Master = 5,
        OMT_Slave = 6,
        Columbus = 7,
    }
}
