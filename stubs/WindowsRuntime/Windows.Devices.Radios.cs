// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
using System;
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    /// <summary>
    /// A radio of this machine. On this stand-in there is one, a Bluetooth radio that is on.
    /// </summary>
    public class Radio
    {
        private Radio(RadioKind kind, RadioState state)
        {
            Kind = kind;
            State = state;
        }

        public RadioKind Kind { get; }

        public RadioState State { get; }

        public static IAsyncOperation<RadioAccessStatus> RequestAccessAsync()
        {
            return new CompletedOperation<RadioAccessStatus>(RadioAccessStatus.Allowed);
        }

        /// <summary>
        /// Completes with the one Bluetooth radio.
        /// </summary>
        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            return new CompletedOperation<IReadOnlyList<Radio>>(new[] { new Radio(RadioKind.Bluetooth, RadioState.On) });
        }

        /// <summary>
        /// A selector for DeviceInformation.FindAllAsync that matches radios.
        /// </summary>
        public static string GetDeviceSelector()
        {
            return "System.Devices.InterfaceClassName:=\"Radio\"";
        }
    }

    /// <summary>
    /// Whether the app may use the radios.
    /// </summary>
    public enum RadioAccessStatus
    {
        Allowed = 1
    }

    /// <summary>
    /// The kind of a radio.
    /// </summary>
    public enum RadioKind
    {
        Bluetooth = 3
    }

    /// <summary>
    /// Whether a radio is on.
    /// </summary>
    public enum RadioState
    {
        On = 1
    }
}
