/*
 * Handles handset keep-alive messages by decoding the raw hardware message and recording its
 * packet sequence number for that uid in the shared tracker. No event is raised, and the tracker's
 * accept or reject result is ignored.
 */
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.MessageHandlers
{
    public class HandsetKeepAliveMessageHandler : IMessageHandler
    {
        private readonly IHandsetSequenceNumberTracker sequenceNumberTracker;

        /// <summary>
        /// This parameterless constructor uses the shared tracker instance, and
        /// MessageHandlersFactory needs it to create this handler.
        /// </summary>
        public HandsetKeepAliveMessageHandler() : this(HandsetSequenceNumberTracker.Instance) { }

        public HandsetKeepAliveMessageHandler(IHandsetSequenceNumberTracker sequenceNumberTracker)
        {
            this.sequenceNumberTracker = sequenceNumberTracker;
        }

        public MessageType HandlesMessageType
        {
            get { return MessageType.HandsetKeepAlive; }
        }

        public void ProcessMessage(IEasirespondDevice device, IDeviceEvents eventDispatcher, HardwareMessage message)
        {
            var handsetKeepAlive = new HandsetKeepAliveMessage(message);

            this.sequenceNumberTracker.UpdateSequenceNumber(handsetKeepAlive.Uid, handsetKeepAlive.PacketSequenceNumber);
        }
    }
}
