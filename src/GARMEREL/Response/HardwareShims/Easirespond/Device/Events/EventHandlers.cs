/*
 * Delegate types for the device's handset join or leave events and key presses.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Events
{
    public delegate void HandsetEventHandler(object sender, HandsetEventArgs e);

    public delegate void KeyPressedEventHandler(object sender, KeyPressedEventArgs e);
}
