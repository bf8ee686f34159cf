using System.IO;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// An open link to a printer, with a stream in each direction.
    /// </summary>
    public interface ZebraSocket
    {
        void Connect();

        Stream GetInputStream();

        Stream GetOutputStream();

        /// <summary>
        /// The count of bytes that can be read without waiting.
        /// </summary>
        int Available { get; }

        void Close();
    }
}
