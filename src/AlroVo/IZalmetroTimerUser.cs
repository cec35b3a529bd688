/*
 * Implemented by objects that receive timer expiry calls, each with an integer callback argument,
 * and that expose a log identifier.
 */
namespace AlroVo
{
    internal interface IZalmetroTimerUser
    {
     	void ZalmetroTimerElapsed( int callbackArg );
    	string LogId {
			get;
    	}
	}
}
