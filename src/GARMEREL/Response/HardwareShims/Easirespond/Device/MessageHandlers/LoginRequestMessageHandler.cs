/*
 * Answers a handset login request. It confirms the login to the device, clears the handset's
 * stored sequence number, then announces the join as a device event and as a hub message, each
 * carrying the uid and battery percentage.
 */
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.MessageHandlers
{
    public class LoginRequestMessageHandler : IMessageHandler
    {
        private TinyMessenger.ITinyMessengerHub messageHub;
        private IHandsetSequenceNumberTracker sequenceNumberTracker;

        /// <summary>
        /// This constructor wires in the shared hub and tracker, which lets MessageHandlersFactory
        /// create the handler.
        /// </summary>
        public LoginRequestMessageHandler() : this(TinyMessenger.Messenger.Instance, HandsetSequenceNumberTracker.Instance) { }

        public LoginRequestMessageHandler(TinyMessenger.ITinyMessengerHub messageHub, IHandsetSequenceNumberTracker sequenceNumberTracker)
        {
            this.messageHub = messageHub;
            this.sequenceNumberTracker = sequenceNumberTracker;
        }

        public MessageType HandlesMessageType
        {
            get
            {
                return MessageType.LoginRequest;
            }
        }

        public void ProcessMessage(IEasirespondDevice device, IDeviceEvents eventDispatcher, HardwareMessage message)
        {
            var loginRequest = new LoginRequestMessage(message);

            device.SendMessage(new ConfirmLoginMessage(loginRequest.Uid), null);
            // After the reset, the handset's next sequence number is accepted whatever its value,
            // so a handset that restarts its numbering low is not rejected as stale.
            this.sequenceNumberTracker.ResetSequenceNumber(loginRequest.Uid);

            eventDispatcher.RaiseHandsetJoinedEvent(loginRequest.Uid, loginRequest.BatteryPercentage);
            this.messageHub.Publish(new TinyMessenger.Messages.HandsetJoinedMessage(this, loginRequest.Uid, loginRequest.BatteryPercentage));
        }
    }
}
