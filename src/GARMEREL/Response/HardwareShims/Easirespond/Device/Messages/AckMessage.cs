namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    /// <summary>
    /// Answers a frame under that frame's sequence number; the first parameter is the return code.
    /// </summary>
    public class AckMessage : DeviceMessageBase
    {
        public AckMessage(AckReturnCode ackReturnCode)
            : this(new Parameters())
        {
            Parameters.Parameter0 = (byte)ackReturnCode;
        }

        private AckMessage(Parameters parameters)
        {
            Parameters = parameters;
        }

        public override MessageType MessageType { get { return MessageType.Ack; } }

        public AckReturnCode AckReturnCode { get { return (AckReturnCode)Parameters.Parameter0; } }

        public static explicit operator AckMessage(HardwareMessage source)
        {
            return new AckMessage(source.Parameters);
        }
    }
}
