using GARMEREL.Response.HardwareShims.Easirespond.Device.Events;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    /// <summary>
    /// Lets message handlers raise the device's events.
    /// </summary>
    public interface IDeviceEvents
    {
        void RaiseHandsetJoinedEvent(uint uid, int batteryPercentage);

        void RaiseHandsetLeftEvent(uint uid);

        void RaiseButtonPressedEvent(uint uid, int batteryPercentage, HardwareButton button);
    }
}
