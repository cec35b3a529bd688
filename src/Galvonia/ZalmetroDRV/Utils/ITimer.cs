/*
 * Timer started with a due time and a period and halted with Stop; it signals through Elapsed.
 */
using System;


namespace GALVONIA.ZalmetroDRV.Utils
{
    internal interface ITimer
    {
        void Start(int dueTime, int period);
        void Stop();

		event System.EventHandler Elapsed;
    }
}
