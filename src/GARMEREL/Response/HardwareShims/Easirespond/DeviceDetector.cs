/*
 * Finds the serial port a device is on by sending each port a get-configuration request and
 * waiting for a successful acknowledgement. DetectDevice tries every port name, at the old baud
 * rate and then the new one, and returns the first match or PortConfiguration.Unknown. The public
 * DevicePresent rechecks one saved configuration. Detection runs under a lock.
 */
using System;
using System.IO.Ports;

using GARMEREL.Response.HardwareShims.Easirespond.Device;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;

namespace GARMEREL.Response.HardwareShims.Easirespond
{
    public static class DeviceDetector
    {
        private static readonly object detectLock = new object();

        public static PortConfiguration DetectDevice()
        {
            lock (detectLock)
            {
                var result = PortConfiguration.Unknown;

                var availablePorts = SerialPort.GetPortNames();
                foreach (var portName in availablePorts)
                {
                    // The old rate is tried first on each port, so a port that answers at both
                    // rates is reported at the old rate.
                    if (DevicePresent(portName, DeviceSettings.OldBaudRate))
                    {
                        result = new PortConfiguration(portName, DeviceSettings.OldBaudRate);
                        break;
                    }
                    else if (DevicePresent(portName, DeviceSettings.NewBaudRate))
                    {
                        result = new PortConfiguration(portName, DeviceSettings.NewBaudRate);
                        break;
                    }
                }

                // A full collection and a wait for finalizers run before returning, while the lock
                // is still held.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                return result;
            }
        }

        public static bool DevicePresent(PortConfiguration portConfiguration)
        {
            // Unknown is matched by reference and is never probed.
            if (portConfiguration == PortConfiguration.Unknown)
            {
                return false;
            }

            return DevicePresent(portConfiguration.PortName, portConfiguration.BaudRate);
        }

        /// <summary>
        /// Opens the port, sends one get-configuration frame with sequence number 1 and empty
        /// parameters, and waits 500 ms. It then reads up to three whole frames and returns true at
        /// the first checksum-valid Ack whose return code is Success. Any exception, such as a 250
        /// ms read timeout, gives false.
        /// </summary>
        private static bool DevicePresent(string portName, int baudRate)
        {
            SerialPort port = null;

            try
            {
                port = new SerialPort(portName, baudRate)
                {
                    DataBits = DeviceSettings.DataBits,
                    StopBits = DeviceSettings.StopBits,
                    ReadBufferSize = DeviceSettings.ReadBufferSize,
                    ReadTimeout = 250,
                    WriteTimeout = 250
                };

                port.Open();
                port.DiscardInBuffer();

                var requestDeviceMessage = new HardwareMessage(MessageType.GetConfiguration, (SequenceNumber)1u, Parameters.Empty);
                var request = (byte[])requestDeviceMessage;

                port.Write(request, 0, request.Length);

                System.Threading.Thread.Sleep(500);

                var buffer = new byte[HardwareMessage.MessageLength];
                for (int i = 0; i < 3; i++)
                {
                    // A reply can arrive in pieces, so reading goes on until the frame is whole.
                    for (int read = 0; read < buffer.Length; )
                    {
                        read += port.Read(buffer, read, buffer.Length - read);
                    }

                    var message = (HardwareMessage)buffer;
                    // Because || short-circuits, the cast to AckMessage is only evaluated once the
                    // frame is an Ack with a valid checksum.
                    if (message.MessageType != MessageType.Ack
                        || message.ChecksumValid == false
                        || ((AckMessage)message).AckReturnCode != AckReturnCode.Success)
                    {
                        continue;
                    }

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (port != null)
                {
                    if (port.IsOpen)
                    {
                        port.BaseStream.Dispose();
                    }
                    port.Dispose();
                }
            }
        }
    }
}
