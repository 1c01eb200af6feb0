namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    /// <summary>
    /// A command the receiver broadcasts to every handset.
    /// </summary>
    public enum BroadcastCommand : byte
    {
        Default = 0,
        Poweroff = 1,
        PreAddress = 2,
    }
}
