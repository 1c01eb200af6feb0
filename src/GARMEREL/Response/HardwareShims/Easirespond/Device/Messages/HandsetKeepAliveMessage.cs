/*
 * Reads a handset's keep-alive frame: the uid from parameter bytes 0 to 3 and the packet sequence
 * number, 0 to 255, from byte 5.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    public class HandsetKeepAliveMessage : HandsetMessageBase
    {
        public HandsetKeepAliveMessage(HardwareMessage incomingMessage) : base(incomingMessage) { }

        public override MessageType MessageType { get { return MessageType.HandsetKeepAlive; } }

        public uint PacketSequenceNumber { get { return Parameters.Parameter5; } }
    }
}
