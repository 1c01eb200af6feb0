/*
 * Converts a raw byte reading to volts, then maps volts linearly onto 0–100 percent between 1.8 V
 * and 3.0 V. PercentageFromParameter chains the two steps.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    internal class VoltageConverter
    {
        private const double VOLTAGE_MULTIPLIER = 0.01724;
        private const double MIN_VOLTAGE = 1.8d;
        private const double MAX_VOLTAGE = 3.0d;

        internal static double VoltageFromParameter(byte param)
        {
            return param * VOLTAGE_MULTIPLIER;
        }
        
        internal static int PercentageFromVoltage(double voltage)
        {
            // Readings at or below the 1.8 V floor return 0, so the result is never negative.
            if (voltage <= MIN_VOLTAGE)
            {
                return 0;
            }
            
            // For example, byte 139 gives 2.39636 V, then 0.59636 × 100 / 1.2 = 49.7, which the
            // cast truncates to 49. Byte 255 gives about 4.40 V, which Min caps at 100.
            var percent = (int)((voltage - MIN_VOLTAGE) * 100.0d / (MAX_VOLTAGE - MIN_VOLTAGE));
            return System.Math.Min(100, percent);
        }
        
        internal static int PercentageFromParameter(byte param)
        {
            return PercentageFromVoltage(VoltageFromParameter(param));
        }
    }
}
