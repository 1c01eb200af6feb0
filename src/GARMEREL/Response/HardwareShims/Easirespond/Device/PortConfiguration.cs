/*
 * Holds a serial port name and baud rate and converts them to and from a "port|baud" config
 * string. The shared Unknown instance stands for no usable configuration and is recognised by
 * reference.
 */
using System;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    public class PortConfiguration
    {
        private const string UNKNOWN_STRING = "Unknown";
        private static readonly PortConfiguration unknown = new PortConfiguration(string.Empty, -1);

        public PortConfiguration(string portName, int baudRate)
        {
            PortName = portName;
            BaudRate = baudRate;
        }

        public static PortConfiguration Unknown { get { return unknown; } }
        public string PortName { get; private set; }
        public int BaudRate { get; private set; }

        /// <summary>
        /// For example, "COM3|9600" gives COM3 at 9600, and "COM3" alone gets
        /// DeviceSettings.NewBaudRate. Null, empty, "unknown" in any case, more than one '|', or a
        /// non-numeric baud rate all give Unknown.
        /// </summary>
        public static PortConfiguration FromConfigString(string configuration)
        {
            if (string.IsNullOrEmpty(configuration)) return Unknown;
            if (configuration.Equals(UNKNOWN_STRING, StringComparison.InvariantCultureIgnoreCase)) return Unknown;

            var bits = configuration.Split('|');
            if (bits.Length > 2) return Unknown;

            var port = bits[0];

            int baudRate;
            if (bits.Length == 1)
            {
                baudRate = DeviceSettings.NewBaudRate;
            }
            else if (!int.TryParse(bits[1], out baudRate))
            {
                return Unknown;
            }

            return new PortConfiguration(port, baudRate);
        }

        public string ToConfigString()
        {
            // This is a reference comparison, so a separately built instance with an empty name
            // and -1 baud is not written as "Unknown".
            return this == Unknown ? UNKNOWN_STRING : string.Format("{0}|{1}", PortName, BaudRate);
        }

        public override string ToString()
        {
            return this == Unknown ? UNKNOWN_STRING : string.Format("{0} ({1})", PortName, BaudRate);
        }
    }
}
