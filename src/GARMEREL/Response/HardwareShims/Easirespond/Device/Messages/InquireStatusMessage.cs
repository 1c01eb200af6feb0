namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    /// <summary>
    /// Asks for the receiver's status, which comes back in the parameters of the ack.
    /// </summary>
    public class InquireStatusMessage : DeviceMessageBase
    {
        public InquireStatusMessage()
        {
            Parameters = Parameters.Empty;
        }

        public override MessageType MessageType { get { return MessageType.InquireStatus; } }
    }
}
