using System;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Events;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    /// <summary>
    /// A receiver that messages can be sent to and that reports handsets joining, leaving and
    /// pressing keys.
    /// </summary>
    public interface IEasirespondDevice
    {
        event HandsetEventHandler HandsetJoined;

        event HandsetEventHandler HandsetLeft;

        event KeyPressedEventHandler KeyPressed;

        void SendMessage(DeviceMessageBase message, Action<IEasirespondDevice, HardwareMessage> callback = null);

        void Initialise();

        void Shutdown();
    }
}
