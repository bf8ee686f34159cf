/*
 * Holds the service GUIDs that choose between the status and printing Bluetooth channels.
 */
using System;

namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothUuids
    {

        internal static readonly Guid STATUS_CHANNEL_ID = new Guid("AEB33570-0B7B-11E3-8FFD-0800200C9A66");
        internal static readonly Guid PRINTING_CHANNEL_ID = new Guid("00001101-0000-1000-8000-00805F9B34FB");


    }
}
