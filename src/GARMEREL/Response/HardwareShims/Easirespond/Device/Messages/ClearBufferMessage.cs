namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    /// <summary>
    /// Tells the receiver to drop what it holds and number its own frames from 1 again.
    /// </summary>
    public class ClearBufferMessage : DeviceMessageBase
    {
        public ClearBufferMessage()
        {
            Parameters = Parameters.Empty;
        }

        public override MessageType MessageType { get { return MessageType.ClearBuffer; } }
    }
}
