namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    using System;
    using System.IO.Ports;

    /// <summary>
    /// The part of a serial port that the device uses.
    /// </summary>
    public interface ISerialPort : IDisposable
    {
        int DataBits { get; set; }

        StopBits StopBits { get; set; }

        int ReadBufferSize { get; set; }

        int BytesToRead { get; }

        void Open();

        void Close();

        void DiscardInBuffer();

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);
    }
}
