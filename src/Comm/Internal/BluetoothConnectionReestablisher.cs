/*
 * Reconnects to a Bluetooth printer after it drops. It copies the MAC address and read timeouts
 * from the old connection into a fresh BluetoothConnection, waits through the base class for the
 * printer to answer with its firmware version, and then passes a Link-OS printer built on the new
 * connection to the handler.
 */
using System;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Comm.Internal
{
	class BluetoothConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
	{
		public BluetoothConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime) { }

		public override void ReestablishConnection(PrinterReconnectionHandler handler)
		{
			// The cast throws InvalidCastException when the connection given to the constructor is
			// not a BluetoothConnection.
			BluetoothConnection btConnection = (BluetoothConnection)zebraPrinterConnection;
			String btMacAddress = btConnection.MACAddress;
			int maxTimeoutForRead = btConnection.MaxTimeoutForRead;
			int timeToWaitForMoreData = btConnection.TimeToWaitForMoreData;

			Connection printerConnection = new BluetoothConnection(btMacAddress, maxTimeoutForRead, timeToWaitForMoreData);
			String fwVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(printerConnection);

			ZebraPrinterLinkOs linkOsPrinter = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(printerConnection));
			handler.PrinterOnline(linkOsPrinter, fwVersion);
		}
	}
}
