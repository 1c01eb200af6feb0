/*
 * Turns a handset powered-off message into a handset-left event for that handset's uid, through
 * the dispatcher the caller passes in. The handler keeps no state of its own.
 */
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.MessageHandlers
{
    public class HandsetPoweredOffHandler : IMessageHandler
    {
        public MessageType HandlesMessageType
        {
            get { return MessageType.HandsetPoweredOff; }
        }

        public void ProcessMessage(IEasirespondDevice device, IDeviceEvents eventDispatcher, HardwareMessage message)
        {
            var handsetPoweredOff = new HandsetPoweredOffMessage(message);

            eventDispatcher.RaiseHandsetLeftEvent(handsetPoweredOff.Uid);
        }
    }
}
