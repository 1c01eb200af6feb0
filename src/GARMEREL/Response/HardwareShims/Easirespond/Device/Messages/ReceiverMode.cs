namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    /// <summary>
    /// The receiver's mode: idle, accepting logins, or taking key presses in normal mode.
    /// </summary>
    public enum ReceiverMode : byte
    {
        Unknown = 0,
        Idle = 1,
        Login = 2,
        Normal = 3,
    }
}
