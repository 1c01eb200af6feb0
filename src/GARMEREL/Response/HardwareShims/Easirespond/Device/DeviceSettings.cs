/*
 * Serial line constants: SerialPortWrapper's constructor defaults to NewBaudRate, DataBits and
 * StopBits, and Plugin passes DataBits and StopBits explicitly.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    using System.IO.Ports;

    /// <summary>
    /// Device configuration settings.
    /// </summary>
    internal static class DeviceSettings
    {
        public const int DataBits = 8;
        public const StopBits StopBits = System.IO.Ports.StopBits.One;
        public const int OldBaudRate = 256000;
        public const int NewBaudRate = 230400;
        public const int ReadBufferSize = 80240;
    }    
}
