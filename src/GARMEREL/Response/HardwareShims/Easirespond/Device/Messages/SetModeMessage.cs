namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    public class SetModeMessage : DeviceMessageBase
    {
        public SetModeMessage(ReceiverMode mode)
        {
            Parameters = new Parameters();
            Parameters.Parameter0 = (byte)mode;
        }

        public override MessageType MessageType { get { return MessageType.SetMode; } }

        /// <summary>
        /// The handsets number their packets from 1 again when the receiver's mode changes.
        /// </summary>
        public override bool RequiresHandsetSequenceNumberReset { get { return true; } }
    }
}
