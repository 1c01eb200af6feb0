/*
 * Carries handset event data: a handset's uid and battery percentage, plus the pressed hardware
 * button for key presses. Each value is set once by a constructor and is read-only after that.
 */
using System;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Events
{
    public class HandsetEventArgs : EventArgs
    {
        /// <summary>
        /// Used when no battery reading is available, and stores -1 as the battery percentage.
        /// </summary>
        public HandsetEventArgs(uint uid)
            : this(uid, -1)
        { }

        public HandsetEventArgs(uint uid, int batteryPercentage)
        {
            Uid = uid;
            BatteryPercentage = batteryPercentage;
        }

        public uint Uid { get; private set; }
        public int BatteryPercentage { get; private set; }
    }

    public class KeyPressedEventArgs : EventArgs
    {
        public KeyPressedEventArgs(uint uid, int batteryPercentage, HardwareButton hardwareButton)
        {
            Uid = uid;
            BatteryPercentage = batteryPercentage;
            HardwareButton = hardwareButton;
        }

        public uint Uid { get; private set; }
        public int BatteryPercentage { get; private set; }
        public HardwareButton HardwareButton { get; private set; }
    }
}
