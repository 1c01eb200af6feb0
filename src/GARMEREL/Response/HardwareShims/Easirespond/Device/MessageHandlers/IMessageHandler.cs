using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.MessageHandlers
{
    /// <summary>
    /// Handles the incoming frames of one message type; MessageHandlersFactory finds every
    /// implementation in this assembly.
    /// </summary>
    public interface IMessageHandler
    {
        MessageType HandlesMessageType { get; }

        void ProcessMessage(IEasirespondDevice device, IDeviceEvents eventDispatcher, HardwareMessage message);
    }
}
