/*
 * Obsolete helper that builds the communication objects from a configuration, passing null as the
 * last argument, and wraps them in a local-only function layer.
 */
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.FunctionLayer
{
    [System.Obsolete]
    class FunctionLayerFactory
    {
        public static IFunctionLayer CreateFunctionLayer(OMConfig configuration)
        {
            IOMComm comm;
            IHermesComm hermesComm;
            Builder.BuildComm(configuration, out comm, out hermesComm, null);
            return new OMFunctionLayer.FunctionLayerLocalOnly(comm, hermesComm);
        }
    }
}
