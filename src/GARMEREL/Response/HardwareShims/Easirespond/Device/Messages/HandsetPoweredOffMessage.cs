/*
 * Reads a handset's powered-off frame, of which only the uid, from the first four parameter bytes,
 * is read.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    public class HandsetPoweredOffMessage : HandsetMessageBase
    {
        public HandsetPoweredOffMessage(HardwareMessage incomingMessage) : base(incomingMessage) { }

        public override MessageType MessageType { get { return MessageType.HandsetPoweredOff; } }
    }
}
