using System.Linq;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A class with convenient static methods for building {@link Connection} objects from strings.
    /// </summary>
    public class ConnectionBuilder
    {
        private ConnectionBuilder()
        {

        }

        static ConnectionBuilder()
        {
            InitializeClasses();
        }

        /// <summary>
        /// Types are registered in this order; Bluetooth types are added only on Windows 10.
        /// </summary>
        static void InitializeClasses()
        {
            AddConnectionType(typeof(MultichannelTcpConnection));
            AddConnectionType(typeof(TcpConnection));
            AddConnectionType(typeof(TcpStatusConnection));

            
            // The driver, USB and Bluetooth types are registered only on Windows.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                AddConnectionType(typeof(DriverPrinterConnection));
                AddConnectionType(typeof(UsbConnection));
                if (new BluetoothHelper().IsWindows10())
                {
                    AddConnectionType(typeof(MultichannelBluetoothConnection));
                    AddConnectionType(typeof(BluetoothConnectionInsecure));
                    AddConnectionType(typeof(BluetoothConnection));
                    AddConnectionType(typeof(BluetoothStatusConnectionInsecure));
                    AddConnectionType(typeof(BluetoothStatusConnection));
                }
            }
        }

        /// <summary>
        /// Add a class to the list of those who can act as connections. A connection type must
        /// implement the {@link Connection} interface and be public. If the constructor might
        /// throw {@link NotMyConnectionDataException} (standard behavior for new connections)
        /// then the constructor must also be public.
        /// </summary>
        /// <param name="c"> connection type</param>
        public static void AddConnectionType(object c)
        {
            ConnectionBuilderInternal.AddConnectionType(c);
        }

        /// <summary>
        /// The connection string can be of several forms and is created by
        /// the "toString" method of the connection classes. This method
        /// builds the connection from the string.
        /// </summary>
        /// <param name="descriptionString">connection description string</param>
        /// <returns>a connection built from the string</returns>
        /// <exception cref="ConnectionException">if unable to build the connection (i.e. the description string is unknown).</exception>
        public static Connection Build(string descriptionString)
        {
            BluetoothHelper bluetoothHelper = new BluetoothHelper();
            // A Bluetooth description on any other OS fails here, before parsing is attempted.
            if (bluetoothHelper.IsBluetoothConnectionString(descriptionString)&&!bluetoothHelper.IsWindows10()) {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
            return ConnectionBuilderInternal.Build(descriptionString);
        }
    }
}
