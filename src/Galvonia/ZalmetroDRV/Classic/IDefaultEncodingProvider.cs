/*
 * Exposes a single read-only default text Encoding to its consumers.
 */
using System.Text;

namespace GALVONIA.ZalmetroDRV.Classic
{
    internal interface IDefaultEncodingProvider
    {
        Encoding DefaultEncoding { get; }
    }
}
