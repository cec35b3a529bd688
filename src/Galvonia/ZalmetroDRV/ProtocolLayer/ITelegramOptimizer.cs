/*
 * Receives a telegram queue as a list; since nothing is returned, any change is made to that list
 * itself.
 */
using System.Collections;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    internal interface ITelegramOptimizer {
        void OptimizeQueue(IList queue);
    }
}
