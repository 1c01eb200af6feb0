/*
 * A broadcast command message that keeps its command both as an enum value and as parameter byte
 * 0. The explicit conversion from a raw HardwareMessage reads that byte back.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    using System;

    using Data;

    public class BroadcastCommandMessage : DeviceMessageBase
    {
        private BroadcastCommand _command;

        public override MessageType MessageType { get { return MessageType.BroadcastCommand; } }

        public BroadcastCommand Command
        {
            get { return _command; }
            set
            {
                _command = value;
                Parameters.Parameter0 = (byte)value;
            }
        }

        public BroadcastCommandMessage()
            : this(BroadcastCommand.PreAddress)
        { }

        public BroadcastCommandMessage(BroadcastCommand command)
        {
            // This must run before Command is set, because the Command setter writes into
            // Parameters.
            Parameters = new Parameters();
            Command = command;
        }

        /// <summary>
        /// Returns null rather than a message when the byte is not a defined BroadcastCommand, so
        /// callers must check the result.
        /// </summary>
        public static explicit operator BroadcastCommandMessage(HardwareMessage source)
        {
            var command = source.Parameters.Parameter0;
            if (!Enum.IsDefined(typeof(BroadcastCommand), command)) return null;

            var castCommand = (BroadcastCommand)Enum.ToObject(typeof(BroadcastCommand), command);
            return new BroadcastCommandMessage(castCommand);
        }
    }
}
