/*
 * Send side of the telegram link, taking one telegram per call.
 */
namespace GALVONIA.ZalmetroDRV.Utils
{
    internal interface IOMCommOut
    {
        void Send(ITelegram tele);
    }
}
