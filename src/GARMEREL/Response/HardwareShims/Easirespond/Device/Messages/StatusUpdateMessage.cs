/*
 * Reads the receiver's status from the parameters of an incoming ack. Parameters 1 to 3 form a
 * network identifier, 4 the receiver mode, 5 to 7 the channel and 8 an error flag.
 */
#region

using System;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;

#endregion

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Messages
{
    public class StatusUpdateMessage : DeviceMessageBase
    {
        public StatusUpdateMessage(HardwareMessage incomingMessage)
        {
            this.Parameters = incomingMessage.Parameters;
        }

        /// <summary>
        /// Reports Ack because status arrives as the reply to a status inquiry, as
        /// EasirespondDevice.UpdateStatus shows.
        /// </summary>
        public override MessageType MessageType
        {
            get
            {
                return MessageType.Ack;
            }
        }

        /// <summary>
        /// Any nonzero parameter 8 counts as errored.
        /// </summary>
        public bool IsErrored
        {
            get
            {
                return !(this.Parameters.Parameter8 == 0);
            }
        }

        public uint NID
        {
            get
            {
                byte networkIdentifierMsb = this.Parameters.Parameter1;
                byte networkIdentifierMidByte = this.Parameters.Parameter2;
                byte networkIdentifierLsb = this.Parameters.Parameter3;
                // Big-endian across parameters 1 to 3: 1,2,3 gives 0x010203.
                return ((uint)networkIdentifierMsb << 16) + ((uint)networkIdentifierMidByte << 8) + networkIdentifierLsb;
            }
        }

        /// <remarks>
        /// The value of ReceiverMode will be 'Unknown' if the byte from the receiver is undefined.
        /// </remarks>
        public ReceiverMode ReceiverMode
        {
            get
            {
                if (!Enum.IsDefined(typeof(ReceiverMode), this.Parameters.Parameter4))
                {
                    return ReceiverMode.Unknown;
                }
                return (ReceiverMode)Enum.ToObject(typeof(ReceiverMode), this.Parameters.Parameter4);
            }
        }

        /// <summary>
        /// Big-endian like NID: parameters 0, 1, 0 give 256, and 1, 0, 0 give 65536.
        /// </summary>
        public uint Channel
        {
            get
            {
                byte top = this.Parameters.Parameter5;
                byte mid = this.Parameters.Parameter6;
                byte bottom = this.Parameters.Parameter7;
                return ((uint)top << 16) + ((uint)mid << 8) + bottom;
            }
        }
    }
}
