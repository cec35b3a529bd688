/*
 * Anything that begins its work only when Start is called.
 */
namespace GALVONIA.ZalmetroDRV.Utils
{
    internal interface IStartable
    {
        void Start();
    }
}
