namespace Zebra.Sdk.Util.Internal
{
    /// <summary>
    /// An inclusive range of whole numbers, such as the count of positional arguments a command takes.
    /// </summary>
    public class Range
    {
        public int Min { get; }

        public int Max { get; }

        public Range(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public bool Contains(int value)
        {
            return value >= Min && value <= Max;
        }
    }
}
