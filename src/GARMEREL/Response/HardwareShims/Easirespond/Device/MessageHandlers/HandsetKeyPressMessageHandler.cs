/*
 * Turns a key-press frame into a button-pressed event. ProcessMessage reads the uid, battery and
 * button from the frame's parameters through HandsetKeyPressMessage, and offers the packet
 * sequence number to the tracker. It raises the event through the dispatcher only when the tracker
 * accepts that number, so a repeated or stale packet is dropped with no event.
 */
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.MessageHandlers
{
    /// <summary>
    /// Reports a key press, unless the tracker refuses its packet number as a repeat.
    /// </summary>
    public class HandsetKeyPressMessageHandler : IMessageHandler
    {
        private readonly IHandsetSequenceNumberTracker sequenceNumberTracker;

        public HandsetKeyPressMessageHandler() : this(HandsetSequenceNumberTracker.Instance) { }

        public HandsetKeyPressMessageHandler(IHandsetSequenceNumberTracker sequenceNumberTracker)
        {
            this.sequenceNumberTracker = sequenceNumberTracker;
        }

        public MessageType HandlesMessageType
        {
            get { return MessageType.HandsetKeyPress; }
        }

        public void ProcessMessage(IEasirespondDevice device, IDeviceEvents eventDispatcher, HardwareMessage message)
        {
            var keyPress = new HandsetKeyPressMessage(message);

            // The packet number is a single byte, 0 to 255; a packet received twice with number 7
            // raises one event, not two.
            if (this.sequenceNumberTracker.UpdateSequenceNumber(keyPress.Uid, keyPress.PacketSequenceNumber))
            {
                eventDispatcher.RaiseButtonPressedEvent(keyPress.Uid, keyPress.BatteryPercentage, keyPress.HardwareButton);
            }
        }
    }
}
