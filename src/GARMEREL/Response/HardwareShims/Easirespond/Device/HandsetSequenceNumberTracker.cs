/*
 * Remembers the last accepted packet sequence number for each handset uid and rejects numbers that
 * do not move forward. The first number seen for a uid is always accepted. Login handling resets a
 * uid, and keep-alive handling updates it.
 */
using System.Collections.Generic;

namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    public class HandsetSequenceNumberTracker : IHandsetSequenceNumberTracker
    {
        private static IHandsetSequenceNumberTracker instance = new HandsetSequenceNumberTracker();
        private Dictionary<uint, uint> lastProcessedSequenceNumbers = new Dictionary<uint, uint>();

        public static IHandsetSequenceNumberTracker Instance
        {
            get { return instance; }
        }

        public bool UpdateSequenceNumber(uint uid, uint sequenceNumber)
        {
            if (lastProcessedSequenceNumbers.TryGetValue(uid, out var lastReceivedSeqNum))
            {
                if (sequenceNumber <= lastReceivedSeqNum)
                {
                    // A lower or equal number is still accepted as a wrap-around when the last
                    // number was at least 248 and the new one is at most 8. For example, last 250
                    // then new 3 is stored, but last 100 then new 3 is rejected.
                    if (lastReceivedSeqNum < 248 || sequenceNumber > 8)
                    {
                        return false;
                    }
                }
            }

            lastProcessedSequenceNumbers[uid] = sequenceNumber;

            return true;
        }

        public void ResetSequenceNumber(uint uid)
        {
            lastProcessedSequenceNumbers.Remove(uid);
        }

        public void ResetAll()
        {
            lastProcessedSequenceNumbers.Clear();
        }
    }
}
