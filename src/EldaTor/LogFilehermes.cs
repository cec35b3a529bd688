/*
 * Carries two public timestamps for when a download started and finished; they stay at default
 * DateTime until a caller sets them.
 */
using System;

namespace EldaTor
{
    class LogFileHermes
    {
        public DateTime _downloadStarted;
        public DateTime _downloadFinished;
        
        public LogFileHermes()
        {
        }
    }


}
