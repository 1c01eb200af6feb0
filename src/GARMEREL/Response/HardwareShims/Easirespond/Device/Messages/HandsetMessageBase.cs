namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    /// <summary>
    /// A frame from a handset, read from its parameters; the uid is in the first four, high byte
    /// first.
    /// </summary>
    public abstract class HandsetMessageBase : DeviceMessageBase
    {
        protected HandsetMessageBase(HardwareMessage incomingMessage)
        {
            Parameters = incomingMessage.Parameters;
        }

        public uint Uid
        {
            get
            {
                return ((uint)Parameters.Parameter0 << 24) + ((uint)Parameters.Parameter1 << 16) + ((uint)Parameters.Parameter2 << 8) + Parameters.Parameter3;
            }
        }
    }
}
