/*
 * Blocks the calling thread for the given number of milliseconds through Thread.Sleep.
 */
using System.Threading;

namespace Zebra.Sdk.Util.Internal
{
    public static class Sleeper
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
