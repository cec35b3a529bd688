using System;

namespace ProtoBuf
{
    /// <summary>
    /// The values are written to the stream, so they must stay unchanged.
    /// </summary>
    internal enum TimeSpanScale
    {
        /// <summary>
        /// Approximately one day
        /// </summary>
        Days = 0,
        /// <summary>
        /// Approximately one hour
        /// </summary>
        Hours = 1,
        /// <summary>
        /// Approximately one minute
        /// </summary>
        Minutes = 2,
        /// <summary>
        /// Approximately one second
        /// </summary>
        Seconds = 3,
        /// <summary>
        /// One millisecond
        /// </summary>
        Milliseconds = 4,
        /// <summary>
        /// One tick
        /// </summary>
        Ticks = 5,
        /// <summary>
        /// A special scale rather than a true scale.
        /// Indicates that the minimum and maximum values should represent
        /// TimeSpan.MinValue and TimeSpan.MaxValue respectively
        /// </summary>
        MinMax = 15
    }
}
