/*
 * Reports on the local Bluetooth radio through two routes: the Windows Runtime Radio and
 * DeviceInformation APIs for access, on/off state and device info, and the Win32 Bluetooth
 * functions in irprops.cpl, called by P/Invoke, for connectability. GetRadioInfo and IsEnabled
 * first request radio access, and they return null or false when the status is not Allowed.
 * GetRadioInfo lists every radio device and picks a Bluetooth one by its Id. IsConnectable opens
 * the first radio through the native find functions, queries it and releases both native handles
 * in its finally block. No state is kept between calls.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;

namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothRadioHelper
    {
        /// <summary>
        /// Sizes the inline name buffer in BLUETOOTH_RADIO_INFO; the managed layout must match the
        /// native one, so changing this shifts every later field.
        /// </summary>
        private const int BLUETOOTH_MAX_NAME_SIZE = 248;

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr handle);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern Boolean BluetoothFindRadioClose(IntPtr radioFindHandle);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern IntPtr BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAM findRadioParam, out IntPtr radioHandle);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern UInt32 BluetoothGetRadioInfo(IntPtr radioPtr, ref BLUETOOTH_RADIO_INFO radioInfo);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern Boolean BluetoothIsConnectable(IntPtr radioPtr);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern Boolean BluetoothIsDiscoverable(IntPtr radioPtr);


        public static async Task<DeviceInformation> GetRadioInfo()
        {
            DeviceInformation btRadioDeviceInfo = null;

            RadioAccessStatus status = await Radio.RequestAccessAsync();
            if (RadioAccessStatus.Allowed == status)
            {
                DeviceInformationCollection radioDevInfoCol = FindAllRadios();
                if (radioDevInfoCol != null && radioDevInfoCol.Count > 0)
                {
                    btRadioDeviceInfo = GetBtRadioDeviceInfo(radioDevInfoCol);
                }
            }
            return btRadioDeviceInfo;
        }

        public static async Task<bool> IsEnabled()
        {

            bool enabled = false;
            RadioAccessStatus status = await Radio.RequestAccessAsync();

            if (RadioAccessStatus.Allowed == status)
            {
                var radios = await Radio.GetRadiosAsync();
                var btRadio = radios.FirstOrDefault(radio => radio.Kind == RadioKind.Bluetooth);

                enabled = btRadio != null && btRadio.State == RadioState.On;
            }
            return enabled;
        }

        /// <summary>
        /// Returns false when no radio is found or its info query fails; any exception, including a
        /// failed native load, is reported as connectable (true).
        /// </summary>
        public static bool IsConnectable()
        {
            bool connectable = false;
            IntPtr radioPtr = IntPtr.Zero;
            IntPtr radioFindPtr = IntPtr.Zero;

            try
            {
                BLUETOOTH_FIND_RADIO_PARAM findPara = new BLUETOOTH_FIND_RADIO_PARAM();
                // Win32 Bluetooth calls read dwSize to check which structure layout they were
                // handed, so it must be set before the call.
                findPara.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAM));
                radioFindPtr = BluetoothFindFirstRadio(ref findPara, out radioPtr);

                if (radioPtr != IntPtr.Zero)
                {
                    BLUETOOTH_RADIO_INFO info = new BLUETOOTH_RADIO_INFO();
                    info.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_RADIO_INFO));
                    UInt32 result = BluetoothGetRadioInfo(radioPtr, ref info);
                    // Zero is the Win32 success code; only then is the radio asked whether it
                    // accepts connections.
                    if (result == 0)
                    {
                        connectable = BluetoothIsConnectable(radioPtr);
                    }
                }

            }
            catch (Exception)
            {
                connectable = true;
            }
            finally
            {
                try
                {
                    // Each handle is released only if it was obtained: the radio handle with
                    // CloseHandle and the search handle with BluetoothFindRadioClose. Errors while
                    // closing are swallowed so they cannot replace the result.
                    if (radioPtr != IntPtr.Zero)
                    {
                        CloseHandle(radioPtr);
                    }
                    if (radioFindPtr != IntPtr.Zero)
                    {
                        BluetoothFindRadioClose(radioFindPtr);
                    }
                }
                catch
                {
                }
            }
            return connectable;
        }

        private static DeviceInformation GetBtRadioDeviceInfo(DeviceInformationCollection radioDevInfoCol)
        {
            DeviceInformation btRadioDeviceInfo = null;

            foreach (DeviceInformation radioDevInfo in radioDevInfoCol)
            {
                // The match ignores case, and the first matching entry wins; null comes back when
                // none matches.
                if (radioDevInfo.Id.ToLower().Contains("bluetooth"))
                {
                    btRadioDeviceInfo = radioDevInfo;
                    break;
                }
            }
            return btRadioDeviceInfo;
        }

        private static DeviceInformationCollection FindAllRadios()
        {
            // Blocks the caller until the enumeration completes, which is why GetResults can be
            // read right after Wait.
            var task = DeviceInformation.FindAllAsync(Radio.GetDeviceSelector());
            task.AsTask().Wait();
            return task.GetResults();
        }

        struct BLUETOOTH_FIND_RADIO_PARAM
        {
            internal uint dwSize;
        };

        /// <summary>
        /// Unicode charset makes szName marshal as an inline buffer of 248 wide characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BLUETOOTH_RADIO_INFO
        {
            internal uint dwSize;
            internal UInt64 address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = BLUETOOTH_MAX_NAME_SIZE)]
            internal string szName;
            internal UInt32 ulClassOfDevice;
            internal UInt16 lmpSubversion;
            internal UInt16 manufacturer;
        };
    }
}
