/*
 * Wraps System.IO.Ports.SerialPort behind ISerialPort so device code depends only on a narrow
 * interface. The constructor rejects a null port name, runs SerialPortFixer against the port name
 * when not on Mono, and then creates the port without opening it, so callers must call Open before
 * any traffic flows. Read, Write, DiscardInBuffer and BytesToRead check IsOpen first and do
 * nothing while the port is closed, with the two reads returning 0. The setters pass values
 * straight to the underlying port, and Dispose disposes that port.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    using System;
    using System.IO.Ports;
    using GARMEREL.Response.HardwareShims.Easirespond.Helpers;
    
    public class SerialPortWrapper: ISerialPort, IDisposable
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every member acts on the same
        /// port for the wrapper's whole life.
        /// </summary>
        private readonly SerialPort serialPort;

        #region Constructors (1) 

        /// <summary>
        /// The defaults come from DeviceSettings, so new SerialPortWrapper("COM3") opens at 230400
        /// baud, no parity, 8 data bits and one stop bit.
        /// </summary>
        public SerialPortWrapper(string portName, int baudRate = DeviceSettings.NewBaudRate, Parity parity = Parity.None, int dataBits = DeviceSettings.DataBits, StopBits stopBits = DeviceSettings.StopBits)
        {
            if (portName == null)
            {
                throw new ArgumentNullException("portName", "serialPort is null.");
            }

            // SerialPortFixer runs only on runtimes other than Mono, and it runs before the
            // SerialPort object exists.
            if (!MonoHelpers.IsMono)
            {
                SerialPortFixer.Execute(portName);
            }

            // Constructing the SerialPort does not open it; IsOpen stays false until Open is
            // called.
            serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
        }

        #endregion Constructors 

        #region Properties (7) 

        public string PortName
        {
            get
            {
                return serialPort.PortName;
            }
        }

        public int DataBits
        {
            get
            {
                return serialPort.DataBits;
            }
            set
            {
                serialPort.DataBits = value;
            }
        }

        public StopBits StopBits
        {
            get
            {
                return serialPort.StopBits;
            }
            set
            {
                serialPort.StopBits = value;
            }
        }

        public int BaudRate
        {
            get
            {
                return serialPort.BaudRate;
            }
            set
            {
                serialPort.BaudRate = value;
            }
        }

        public int ReadBufferSize
        {
            get
            {
                return serialPort.ReadBufferSize;
            }
            set
            {
                serialPort.ReadBufferSize = value;
            }
        }

        /// <summary>
        /// A closed port reports 0 rather than throwing, so a polling loop sees an unopened port as
        /// one with no pending data.
        /// </summary>
        public int BytesToRead
        {
            get
            {
                if (serialPort.IsOpen == false)
                {
                    return 0;
                }

                return serialPort.BytesToRead;
            }
        }

        public bool IsOpen
        {
            get
            {
                return serialPort.IsOpen;
            }
        }

        #endregion Properties 

        #region Methods (6) 

        // Public Methods (6) 

        public void Open()
        {
            serialPort.Open();
        }

        public void Close()
        {
            serialPort.Close();
        }

        /// <summary>
        /// Does nothing on a closed port, so it is harmless to call before Open or after Close.
        /// </summary>
        public void DiscardInBuffer()
        {
            if (serialPort.IsOpen == false)
            {
                return;
            }

            serialPort.DiscardInBuffer();
        }

        /// <summary>
        /// Returns 0 without touching buffer when the port is closed, which callers cannot tell
        /// apart from a read that produced no bytes.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (serialPort.IsOpen == false)
            {
                return 0;
            }

            return serialPort.Read(buffer, offset, count);
        }

        /// <summary>
        /// Bytes written while the port is closed are dropped with no exception and no indication
        /// to the caller.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (serialPort.IsOpen == false)
            {
                return;
            }

            serialPort.Write(buffer, offset, count);
        }

        public void Dispose()
        {
            // It's easier to dispose of the underlying serial port than it is to implement each method here
            // passing the execution along. The interface exposes a limited subset anyway.
            serialPort.Dispose();
        }

        #endregion Methods 
    }
}
