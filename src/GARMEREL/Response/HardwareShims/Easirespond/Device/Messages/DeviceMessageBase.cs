/*
 * Base for device messages. By default a message needs an acknowledgement and no handset sequence
 * reset.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    public abstract class DeviceMessageBase
    {
        public abstract MessageType MessageType { get; }
        public virtual bool RequiresHandsetSequenceNumberReset { get { return false; } }
        public virtual bool RequiresAck { get { return true; } }

        public virtual Parameters Parameters { get; protected set; }
    }
}
