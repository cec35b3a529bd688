/*
 * Keeps one timestamp per packet kind and allows a packet only when more than the set window has
 * passed since the last Set call for that kind, so callers check first and then mark. The
 * timestamps start at DateTime.MinValue, so the first packet of each kind always passes. With a
 * 500 ms window, a GO marked at 0 ms blocks one at 300 ms and lets one through at 600 ms.
 */
using System;

namespace GALVONIA.Ethernet
{
    /// <summary>Inorder to avoid repeated corrupt communication we ignore old "HelloHost" packets and "Go" packets until a time has passed.</summary>
    class UdpPackageRefuser
    {
        private DateTime _lastHelloHostRecTime;
        private DateTime _lastGoRecTime;
        private TimeSpan _blockedPackagesTime;

        public UdpPackageRefuser(TimeSpan blockedPackagesTime)
        {
            _blockedPackagesTime = blockedPackagesTime;
        }

        public bool IsHelloHostAllowed()
        {
            if (DateTime.Now.Subtract(_lastHelloHostRecTime).TotalMilliseconds > _blockedPackagesTime.TotalMilliseconds)
                return true;
            return false;
        }
        public void SetHelloHostProcessing()
        {
            _lastHelloHostRecTime = DateTime.Now;
        }
        
        public bool IsGoAllowed()
        {
            if (DateTime.Now.Subtract(_lastGoRecTime).TotalMilliseconds > _blockedPackagesTime.TotalMilliseconds)
                return true;
            return false;
        }
        public void SetGoProcessing()
        {
            _lastGoRecTime = DateTime.Now;
        }

    }

}
