namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    public interface IHandsetSequenceNumberTracker
    {
        /// <summary>
        /// Records the number and returns true, or returns false for a repeated or stale number.
        /// </summary>
        bool UpdateSequenceNumber(uint uid, uint sequenceNumber);

        void ResetSequenceNumber(uint uid);

        void ResetAll();
    }
}
