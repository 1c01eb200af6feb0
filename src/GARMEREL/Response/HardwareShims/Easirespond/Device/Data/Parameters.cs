/*
 * Holds a frame's parameter bytes in one array, and the first nine are byte properties that read
 * and write it in place. The explicit casts to and from byte[] copy the array, so a caller's array
 * and an instance never share storage. Only the private constructor wraps an array as given.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Data
{
    /// <summary>
    /// The 16 parameter bytes of a frame.
    /// </summary>
    public class Parameters
    {
        private const int Length = 16;
        private readonly byte[] data;

        /// <summary>
        /// Starts with all 16 bytes zero.
        /// </summary>
        public Parameters() : this(new byte[Length]) { }

        private Parameters(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// A new set of zero bytes each time, since parameters can be changed.
        /// </summary>
        public static Parameters Empty { get { return new Parameters(); } }

        public byte Parameter0 { get { return data[0]; } set { data[0] = value; } }
        public byte Parameter1 { get { return data[1]; } set { data[1] = value; } }
        public byte Parameter2 { get { return data[2]; } set { data[2] = value; } }
        public byte Parameter3 { get { return data[3]; } set { data[3] = value; } }
        public byte Parameter4 { get { return data[4]; } set { data[4] = value; } }
        public byte Parameter5 { get { return data[5]; } set { data[5] = value; } }
        public byte Parameter6 { get { return data[6]; } set { data[6] = value; } }
        public byte Parameter7 { get { return data[7]; } set { data[7] = value; } }
        public byte Parameter8 { get { return data[8]; } set { data[8] = value; } }

        public static explicit operator Parameters(byte[] source)
        {
            // Any length is accepted: from a 4-byte array, Parameter0 to Parameter3 work and
            // reading Parameter4 throws IndexOutOfRangeException.
            return new Parameters((byte[])source.Clone());
        }

        public static explicit operator byte[](Parameters source)
        {
            return (byte[])source.data.Clone();
        }
    }
}
