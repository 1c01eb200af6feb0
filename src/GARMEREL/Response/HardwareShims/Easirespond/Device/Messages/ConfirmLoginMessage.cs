namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    /// <summary>
    /// Accepts a handset's login; the uid goes in the first four parameters, high byte first.
    /// </summary>
    public class ConfirmLoginMessage : DeviceMessageBase
    {
        public ConfirmLoginMessage(uint uid)
        {
            Parameters = new Parameters();
            Parameters.Parameter0 = (byte)(uid >> 24);
            Parameters.Parameter1 = (byte)(uid >> 16);
            Parameters.Parameter2 = (byte)(uid >> 8);
            Parameters.Parameter3 = (byte)uid;
        }

        public override MessageType MessageType { get { return MessageType.ConfirmLogin; } }
    }
}
