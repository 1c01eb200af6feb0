namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Data
{
    /// <summary>
    /// A 16-bit frame sequence number, sent high byte first.
    /// </summary>
    public class SequenceNumber
    {
        private readonly ushort value;

        private SequenceNumber(ushort value)
        {
            this.value = value;
        }

        /// <summary>
        /// Keeps the low 16 bits, so numbers past 65535 wrap round to 0.
        /// </summary>
        public static explicit operator SequenceNumber(uint source)
        {
            return new SequenceNumber((ushort)source);
        }

        public static explicit operator uint(SequenceNumber source)
        {
            return source.value;
        }

        public static explicit operator SequenceNumber(byte[] source)
        {
            return new SequenceNumber((ushort)((source[0] << 8) | source[1]));
        }

        public static explicit operator byte[](SequenceNumber source)
        {
            return new[] { (byte)(source.value >> 8), (byte)source.value };
        }
    }
}
