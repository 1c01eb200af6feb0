/*
 * Reads a key-press frame: the uid from parameter bytes 0 to 3, the battery from byte 4 through
 * VoltageConverter, the packet number from byte 5 and the button from byte 6.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;
    using Events;

    public class HandsetKeyPressMessage : HandsetMessageBase
    {
        public HandsetKeyPressMessage(HardwareMessage incomingMessage) : base(incomingMessage) { }

        public override MessageType MessageType { get { return MessageType.HandsetKeyPress; } }

        public int BatteryPercentage { get { return VoltageConverter.PercentageFromParameter(Parameters.Parameter4); } }

        public uint PacketSequenceNumber { get { return Parameters.Parameter5; } }

        /// <summary>
        /// A byte above 6 becomes a HardwareButton value with no name.
        /// </summary>
        public HardwareButton HardwareButton { get { return (HardwareButton)Parameters.Parameter6; } }
    }
}
