namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    /// <summary>
    /// The result an ack carries in its first parameter.
    /// </summary>
    public enum AckReturnCode : byte
    {
        Success = 0,
        ChecksumFailed = 1,
    }
}
