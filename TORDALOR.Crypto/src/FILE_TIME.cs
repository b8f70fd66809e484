/*
 * Splits a 64-bit file time into low and high 32-bit halves and joins them again.
 */
namespace TORDALOR.Crypto
{
    internal struct FILE_TIME
    {
        internal uint ftTimeLow;
        internal uint ftTimeHigh;

        /// <summary>
        /// For example, 0x100000002 gives ftTimeLow 2 and ftTimeHigh 1, and ToTicks joins these
        /// back into 0x100000002.
        /// </summary>
        public FILE_TIME(long fileTime)
        {
            ftTimeLow = (uint)fileTime;
            ftTimeHigh = (uint)(fileTime >> 32);
        }

        public long ToTicks()
        {
            return ((long)ftTimeHigh << 32) + ftTimeLow;
        }
    }
}
