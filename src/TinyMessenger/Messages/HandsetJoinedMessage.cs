/*
 * A hub message announcing a joined handset with its uid and battery percentage. The base class
 * holds the sender only through a weak reference.
 */
namespace TinyMessenger.Messages
{
    public class HandsetJoinedMessage : TinyMessageBase
    {
        public HandsetJoinedMessage(object sender, uint uid, int batteryPercentage) : base(sender)
        {
            Uid = uid;
            BatteryPercentage = batteryPercentage;
        }

        public uint Uid { get; private set; }
        public int BatteryPercentage { get; private set; }
    }
}
