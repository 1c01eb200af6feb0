/*
 * Values 8 to 11 mark frames from handsets, each read by a HandsetMessageBase subclass; the lower
 * values mark receiver commands and acks.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    /// <summary>
    /// The type byte of a frame.
    /// </summary>
    public enum MessageType : byte
    {
        Ack = 1,
        ClearBuffer = 2,
        GetConfiguration = 3,
        InquireStatus = 4,
        SetMode = 5,
        BroadcastCommand = 6,
        ConfirmLogin = 7,
        LoginRequest = 8,
        HandsetKeyPress = 9,
        HandsetKeepAlive = 10,
        HandsetPoweredOff = 11,
    }
}
