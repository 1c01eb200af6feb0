/*
 * Reads a handset's login request: the uid from parameter bytes 0 to 3, and a battery percentage
 * that VoltageConverter derives from byte 4.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using Data;

    public class LoginRequestMessage : HandsetMessageBase
    {
        public LoginRequestMessage(HardwareMessage incomingMessage) : base(incomingMessage) { }

        public override MessageType MessageType { get { return MessageType.LoginRequest; } }

        public int BatteryPercentage { get { return VoltageConverter.PercentageFromParameter(Parameters.Parameter4); } }
    }
}
