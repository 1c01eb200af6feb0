/*
 * Represents one fixed 22-byte frame exchanged with the device and converts it to and from raw
 * bytes. The parser reads start byte 1, then checksum, message type, a two-byte sequence number,
 * sixteen parameter bytes and end byte 2. Outgoing frames get their checksum computed on
 * construction. Parsed frames keep the checksum as received, so ChecksumValid can compare it
 * against a recalculation later.
 */
#region

using System;
using System.Linq;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;

#endregion

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Data
{
    public class HardwareMessage
    {
        /// <summary>
        /// Used for outgoing frames. It chains to the full constructor with a placeholder checksum
        /// of 0, so all fields are set and null arguments rejected before the real checksum is
        /// computed from them.
        /// </summary>
        public HardwareMessage(MessageType messageType, SequenceNumber sequenceNumber, Parameters parameters)
            : this(messageType, 0, sequenceNumber, parameters)
        {
            this.Checksum = this.CalculateChecksum();
        }

        public HardwareMessage(MessageType messageType, byte checksum, SequenceNumber sequenceNumber, Parameters parameters)
        {
            if (sequenceNumber == null)
            {
                throw new ArgumentNullException("sequenceNumber", "sequenceNumber is null.");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "parameters is null.");
            }
            this.Start = 1;
            this.MessageType = messageType;
            this.SequenceNumber = sequenceNumber;
            this.Parameters = parameters;
            this.Checksum = checksum;
            this.End = 2;
        }

        /// <summary>
        /// 1 start + 1 checksum + 1 type + 2 sequence + 16 parameters + 1 end = 22.
        /// </summary>
        public static int MessageLength
        {
            get
            {
                return 22;
            }
        }

        public byte Start { get; private set; }

        public byte Checksum { get; private set; }

        public MessageType MessageType { get; private set; }

        public SequenceNumber SequenceNumber { get; set; }

        public Parameters Parameters { get; set; }

        public byte End { get; private set; }

        /// <summary>
        /// Recalculated from the current fields on each read, so assigning SequenceNumber or
        /// Parameters after construction changes the result.
        /// </summary>
        public bool ChecksumValid
        {
            get
            {
                return this.CalculateChecksum() == this.Checksum;
            }
        }

        public bool IsAck
        {
            get
            {
                return this.MessageType == MessageType.Ack;
            }
        }

        public static implicit operator byte[](HardwareMessage source)
        {
            var data = new byte[] { source.Start, source.Checksum, (byte)source.MessageType };
            return data.Concat((byte[])source.SequenceNumber).Concat((byte[])source.Parameters).Concat(new[] { source.End }).ToArray();
        }

        /// <summary>
        /// Every rejection throws ArgumentException or a subclass of it. The checksum is stored as
        /// received, not verified here.
        /// </summary>
        public static implicit operator HardwareMessage(byte[] source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (source.Length != MessageLength)
            {
                throw new ArgumentOutOfRangeException("source");
            }
            var start = source.First();
            if (start != 1)
            {
                throw new ArgumentException("Start byte must be 1");
            }
            var end = source.Last();
            if (end != 2)
            {
                throw new ArgumentException("End byte must be 2");
            }
            var checksum = source.Skip(1).First();
            var messageByte = source.Skip(2).First();
            if (!Enum.IsDefined(typeof(MessageType), messageByte))
            {
                throw new ArgumentException("MessageType is unknown");
            }
            var messageType = (MessageType)Enum.ToObject(typeof(MessageType), messageByte);
            var sequenceNumber = source.Skip(3).Take(2).ToArray();
            var parameters = source.Skip(5).Take(16).ToArray();
            return new HardwareMessage(messageType, checksum, (SequenceNumber)sequenceNumber, (Parameters)parameters);
        }

        /// <summary>
        /// Sums start, type, both sequence bytes, all parameter bytes and end in an int, keeps the
        /// low byte and inverts it; the checksum byte itself is left out. Example: a sum of 0x1234
        /// keeps 0x34 and returns 0xCB.
        /// </summary>
        private byte CalculateChecksum()
        {
            var checksum = 0;
            checksum += this.Start;
            checksum += (byte)this.MessageType;
            var sequenceBytes = (byte[])this.SequenceNumber;
            checksum += sequenceBytes[0];
            checksum += sequenceBytes[1];
            var parameters = (byte[])this.Parameters;
            checksum = parameters.Aggregate(checksum, (b1, b2) => b1 + b2);
            checksum += this.End;
            return (byte)~(checksum & 0xff);
        }
    }
}
