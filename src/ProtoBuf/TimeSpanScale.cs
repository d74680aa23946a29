/*
 * Time units from Days (0) to Ticks (5), plus MinMax at 15.
 */
namespace ProtoBuf
{
    internal enum TimeSpanScale : int
    {
        Days = 0,
        Hours = 1,
        Minutes = 2,
        Seconds = 3,
        Milliseconds = 4,
        Ticks = 5,
        MinMax = 15
    }
}
