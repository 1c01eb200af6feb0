/*
 * Drives a receiver over a serial port using HardwareMessage frames. Outgoing messages get a
 * rising sequence number and are written under a lock. Those needing an ack are kept in a table,
 * rewritten every 500 ms until acked, and the device shuts down if one stays unacked over 4 s. Two
 * 50 ms timers handle input: one reads whole frames, checks checksum and sequence, acks and queues
 * them; the other drains the queue, passing acks to send callbacks and other types to handlers
 * bound by type, then resends. Initialise must run first to open the port and start the timers.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Events;
using GARMEREL.Response.HardwareShims.Easirespond.Device.MessageHandlers;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;
using Timer = System.Timers.Timer;

#endregion

namespace GARMEREL.Response.HardwareShims.Easirespond.Device
{
    public sealed class EasirespondDevice : IEasirespondDevice, IDisposable, IDeviceEvents
    {
        private const int INCOMING_DATA_PROCESSOR_TIMER_TICK = 50;
        private const int INCOMING_MESSAGE_PROCESSOR_TIMER_TICK = 50;
        private const int RESEND_TIMEOUT = 500;
        private const int SHUTDOWN_TIMEOUT = 4000;
        private readonly ISerialPort serialPort;
        private readonly IHandsetSequenceNumberTracker handsetSequenceNumberTracker;
        private readonly object comPadlock = new object();
        private readonly Dictionary<MessageType, Action<IEasirespondDevice, IDeviceEvents, HardwareMessage>> messageHandlers;
        private readonly Timer incomingDataProcessorTimer = new Timer();
        private readonly Timer incomingMessageProcessorTimer = new Timer();
        private readonly ConcurrentQueue<HardwareMessage> incomingMessageQueue;
        /// <summary>
        /// Keyed by the outgoing sequence number; holds the first send time, the framed message, the
        /// optional callback run when the ack arrives and the time it was last written.
        /// </summary>
        private readonly ConcurrentDictionary<uint, Tuple<DateTime, HardwareMessage, Action<IEasirespondDevice, HardwareMessage>, DateTime>> outgoingMessagesAwaitingAck;
        /// <summary>
        /// Reused for every frame read and overwritten on each read, so a frame must be parsed
        /// before the next one is read.
        /// </summary>
        private readonly byte[] incomingMessageDataBuffer = new byte[HardwareMessage.MessageLength];
        private uint outgoingMessageSequenceNumber;
        /// <summary>
        /// Last accepted incoming sequence number. While it is 0, the duplicate check is turned
        /// off.
        /// </summary>
        private uint incomingMessageSequenceNumber;

        public EasirespondDevice(
            ISerialPort serialPort,
            IEnumerable<IMessageHandler> messageHandlers,
            IHandsetSequenceNumberTracker handsetSequenceNumberTracker)
        {
            if (serialPort == null)
            {
                throw new ArgumentNullException("serialPort", "serialPort is null.");
            }
            this.serialPort = serialPort;
            this.handsetSequenceNumberTracker = handsetSequenceNumberTracker;
            this.incomingMessageQueue = new ConcurrentQueue<HardwareMessage>();
            this.outgoingMessagesAwaitingAck =
                new ConcurrentDictionary<uint, Tuple<DateTime, HardwareMessage, Action<IEasirespondDevice, HardwareMessage>, DateTime>>();
            this.messageHandlers = new Dictionary<MessageType, Action<IEasirespondDevice, IDeviceEvents, HardwareMessage>>();
            this.BindHandlers(messageHandlers);
            this.incomingDataProcessorTimer.AutoReset = true;
            this.incomingDataProcessorTimer.Interval = INCOMING_DATA_PROCESSOR_TIMER_TICK;
            this.incomingDataProcessorTimer.Elapsed += this.ProcessIncomingData;
            this.incomingMessageProcessorTimer.AutoReset = true;
            this.incomingMessageProcessorTimer.Interval = INCOMING_MESSAGE_PROCESSOR_TIMER_TICK;
            this.incomingMessageProcessorTimer.Elapsed += this.ProcessIncomingMessageQueue;
            this.ReceiverMode = ReceiverMode.Unknown;
        }

        public event HandsetEventHandler HandsetJoined;

        public event HandsetEventHandler HandsetLeft;

        public event KeyPressedEventHandler KeyPressed;

        public event EventHandler StatusUpdated;

        public bool IsErrored { get; private set; }

        public uint Channel { get; private set; }

        public ReceiverMode ReceiverMode { get; private set; }

        /// <summary>
        /// Writes the frame at once. Only when RequiresAck is set is it recorded, so the queue
        /// timer resends it and runs callback when the matching ack arrives; otherwise callback is
        /// ignored.
        /// </summary>
        public void SendMessage(DeviceMessageBase message, Action<IEasirespondDevice, HardwareMessage> callback = null)
        {
            if (message.RequiresHandsetSequenceNumberReset)
            {
                this.handsetSequenceNumberTracker.ResetAll();
            }
            // The sequence number is taken and incremented in one step, so two threads sending at
            // once never share one, and every message, acknowledged or not, uses up one number.
            var sequenceNumber = Interlocked.Increment(ref this.outgoingMessageSequenceNumber) - 1;
            // Increment returns the new value, so subtracting 1 gives the number before it: the
            // first message sent uses 0.
            var outgoingMessage = new HardwareMessage(message.MessageType, (SequenceNumber)sequenceNumber, message.Parameters);
            this.WriteHardwareMessageToSerialPort(outgoingMessage);
            // Both timestamps start as now. The first is the original send time used for the 4 s
            // shutdown limit; the second is the last write, used for the 500 ms resend interval.
            if (message.RequiresAck)
            {
                this.outgoingMessagesAwaitingAck.TryAdd(
                    sequenceNumber,
                    new Tuple<DateTime, HardwareMessage, Action<IEasirespondDevice, HardwareMessage>, DateTime>(
                        DateTime.Now,
                        outgoingMessage,
                        callback,
                        DateTime.Now));
            }
        }

        /// <summary>
        /// Port settings are applied before Open, and bytes already waiting are discarded so frame
        /// parsing starts on fresh input. The clear-buffer message is written before the timers
        /// start, so nothing received in reply is read until they run.
        /// </summary>
        public void Initialise()
        {
            this.serialPort.DataBits = DeviceSettings.DataBits;
            this.serialPort.StopBits = DeviceSettings.StopBits;
            this.serialPort.ReadBufferSize = DeviceSettings.ReadBufferSize;
            this.serialPort.Open();
            this.serialPort.DiscardInBuffer();
            this.SendMessage(new ClearBufferMessage(), null);
            this.StartProcessingTimers();
        }

        /// <summary>
        /// Timers are stopped first, so no reads, dispatches or resends run while the port closes.
        /// Any exception from the final write or the close is swallowed, and entries still awaiting
        /// ack stay in the table.
        /// </summary>
        public void Shutdown()
        {
            this.StopProcessingTimers();
            if (this.serialPort != null)
            {
                try
                {
                    this.SendMessage(new ClearBufferMessage(), null);
                    this.serialPort.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            this.StopProcessingTimers();
            if (this.serialPort != null)
            {
                try
                {
                    this.serialPort.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The status arrives as the parameters of the inquiry's ack. The update therefore runs in
        /// the ack callback on the queue timer's thread, not on the caller's.
        /// </summary>
        public void UpdateStatus(Action<IEasirespondDevice> updatedCallback = null)
        {
            this.SendMessage(
                new InquireStatusMessage(),
                (
                    easirespondDevice,
                    message) =>
                this.ReceiveStatusUpdate(easirespondDevice, message, updatedCallback));
        }

        /// <summary>
        /// Called by message handlers, which receive this device as their IDeviceEvents argument.
        /// The delegate is copied to a local so an unsubscribe between the null check and the call
        /// cannot cause a null call.
        /// </summary>
        void IDeviceEvents.RaiseHandsetJoinedEvent(uint uid, int batteryPercentage)
        {
            var handler = this.HandsetJoined;
            if (handler != null)
            {
                handler(this, new HandsetEventArgs(uid, batteryPercentage));
            }
        }

        void IDeviceEvents.RaiseHandsetLeftEvent(uint uid)
        {
            var handler = this.HandsetLeft;
            if (handler != null)
            {
                handler(this, new HandsetEventArgs(uid));
            }
        }

        void IDeviceEvents.RaiseButtonPressedEvent(uint uid, int batteryPercentage, HardwareButton button)
        {
            var handler = this.KeyPressed;
            if (handler != null)
            {
                handler(this, new KeyPressedEventArgs(uid, batteryPercentage, button));
            }
        }

        /// <summary>
        /// One handler per message type: Dictionary.Add throws if two handlers claim the same type.
        /// </summary>
        private void BindHandlers(IEnumerable<IMessageHandler> handlers)
        {
            foreach (var handler in handlers)
            {
                this.messageHandlers.Add(handler.HandlesMessageType, handler.ProcessMessage);
            }
        }

        private void StartProcessingTimers()
        {
            this.incomingDataProcessorTimer.Enabled = true;
            this.incomingMessageProcessorTimer.Enabled = true;
        }

        private void StopProcessingTimers()
        {
            this.incomingDataProcessorTimer.Enabled = false;
            this.incomingMessageProcessorTimer.Enabled = false;
        }

        /// <summary>
        /// Each timer handler turns its own timer off on entry and back on at exit. With AutoReset
        /// on, this stops a slow tick from overlapping the next one on another thread-pool thread.
        /// </summary>
        private void ProcessIncomingData(object sender, ElapsedEventArgs e)
        {
            this.incomingDataProcessorTimer.Enabled = false;
            // Only whole 22-byte frames are read; a shorter remainder waits for a later tick.
            while (this.serialPort.BytesToRead >= HardwareMessage.MessageLength)
            {
                this.serialPort.Read(this.incomingMessageDataBuffer, 0, HardwareMessage.MessageLength);
                try
                {
                    HardwareMessage message = this.incomingMessageDataBuffer;
                    this.ProcessIncomingHardwareMessage(message);
                }
                catch (ArgumentException)
                {
                    // Any ArgumentException from parsing or handling (wrong start or end byte,
                    // wrong length, unknown type) discards everything buffered. The bad frame and
                    // any after it are dropped, so the next read begins with bytes that arrive
                    // afterwards.
                    this.serialPort.DiscardInBuffer();
                }
            }
            this.incomingDataProcessorTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on the data timer thread and only filters, acks and queues; dispatch happens later
        /// on the queue timer.
        /// </summary>
        private void ProcessIncomingHardwareMessage(HardwareMessage incomingMessage)
        {
            if (!incomingMessage.ChecksumValid)
            {
                this.AcknowledgeIncomingMessage(incomingMessage.SequenceNumber, AckReturnCode.ChecksumFailed);
                return;
            }
            // Acks and keep-alives skip the sequence checks and are never acked back.
            if (incomingMessage.IsAck || (incomingMessage.MessageType == MessageType.HandsetKeepAlive))
            {
                this.incomingMessageQueue.Enqueue(incomingMessage);
                return;
            }
            // Drops repeats without an ack: with last 100, incoming 100 or 99 is ignored. Near
            // wraparound (last at or above 65525), incoming 0 to 8 passes, so last 65530 then 3 is
            // accepted, while 65528 is still dropped.
            if ((this.incomingMessageSequenceNumber != 0) && ((uint)incomingMessage.SequenceNumber <= this.incomingMessageSequenceNumber)
                && ((this.incomingMessageSequenceNumber < UInt16.MaxValue - 10)
                    || ((uint)incomingMessage.SequenceNumber > 8)))
            {
                return;
            }
            // Drops frames that skip ahead, also without an ack: with last 100, incoming 102 is
            // ignored. With last 0, only 0 or 1 pass.
            if ((uint)incomingMessage.SequenceNumber > (this.incomingMessageSequenceNumber + 1))
            {
                return;
            }
            this.incomingMessageQueue.Enqueue(incomingMessage);
            this.incomingMessageSequenceNumber = (uint)incomingMessage.SequenceNumber;
            this.AcknowledgeIncomingMessage(incomingMessage.SequenceNumber, AckReturnCode.Success);
        }

        private void ProcessIncomingMessageQueue(object sender, ElapsedEventArgs e)
        {
            this.incomingMessageProcessorTimer.Enabled = false;
            try
            {
                HardwareMessage message;
                // All queued messages are dispatched before resends are checked. An ack received
                // this tick therefore removes its entry before it could be resent.
                while (this.incomingMessageQueue.TryDequeue(out message))
                {
                    this.DispatchIncomingMessage(message);
                }
                // Lazy query over the live dictionary. Entries whose last write is over 500 ms old
                // are resent, for example one last written at t=0 and checked at t=550.
                var messagesPastResendTimeout =
                    this.outgoingMessagesAwaitingAck.Where(
                        t => t.Value.Item4.AddMilliseconds(RESEND_TIMEOUT) < DateTime.Now);
                foreach (var unacknowledgedMessage in messagesPastResendTimeout)
                {
                    // Sent over 4 s ago and still unacked: Shutdown stops both timers, and the
                    // early return leaves them stopped.
                    if (unacknowledgedMessage.Value.Item1.AddMilliseconds(SHUTDOWN_TIMEOUT) < DateTime.Now)
                    {
                        this.Shutdown();
                        return;
                    }
                    this.ResendUnacknowledgedMessage(unacknowledgedMessage.Value.Item2);
                    // The next resend is timed from this one; an entry acknowledged meanwhile is
                    // not put back.
                    var value = unacknowledgedMessage.Value;
                    this.outgoingMessagesAwaitingAck.TryUpdate(
                        unacknowledgedMessage.Key,
                        Tuple.Create(value.Item1, value.Item2, value.Item3, DateTime.Now),
                        value);
                }
            }
            catch (Exception)
            {
                // A throwing handler, ack callback or event subscriber must not leave the timer off.
                this.incomingMessageProcessorTimer.Enabled = true;
                throw;
            }
            this.incomingMessageProcessorTimer.Enabled = true;
        }

        private void DispatchIncomingMessage(HardwareMessage message)
        {
            if (message.IsAck)
            {
                this.ProcessIncomingAck(message);
                return;
            }
            this.ProcessIncomingMessage(message);
        }

        /// <summary>
        /// Types with no bound handler are dropped silently. The handler gets this device twice,
        /// once to send through and once to raise events on.
        /// </summary>
        private void ProcessIncomingMessage(HardwareMessage message)
        {
            Action<IEasirespondDevice, IDeviceEvents, HardwareMessage> handler;
            if (this.messageHandlers.TryGetValue(message.MessageType, out handler))
            {
                handler(this, this, message);
            }
        }

        /// <summary>
        /// Matched by sequence number; an ack with no entry (unknown, late or repeated) is ignored.
        /// Removing the entry first means a callback runs at most once. The callback receives the
        /// ack frame, not the original message, whatever its return code.
        /// </summary>
        private void ProcessIncomingAck(HardwareMessage message)
        {
            Tuple<DateTime, HardwareMessage, Action<IEasirespondDevice, HardwareMessage>, DateTime> originalMessage;
            this.outgoingMessagesAwaitingAck.TryRemove((uint)message.SequenceNumber, out originalMessage);
            if ((originalMessage != null) && (originalMessage.Item3 != null))
            {
                originalMessage.Item3(this, message);
            }
        }

        private void ResendUnacknowledgedMessage(HardwareMessage message)
        {
            this.WriteHardwareMessageToSerialPort(message);
        }

        /// <summary>
        /// Reuses the incoming frame's sequence number rather than taking a new outgoing one, and
        /// is never added to the ack table.
        /// </summary>
        private void AcknowledgeIncomingMessage(SequenceNumber sequenceNumber, AckReturnCode ackReturnCode)
        {
            var ackMessage = new AckMessage(ackReturnCode);
            var outgoingMessage = new HardwareMessage(MessageType.Ack, sequenceNumber, ackMessage.Parameters);
            this.WriteHardwareMessageToSerialPort(outgoingMessage);
        }

        /// <summary>
        /// Called from caller threads and both timers; the lock keeps each 22-byte frame write
        /// whole. The implicit conversion to byte[] builds the frame bytes.
        /// </summary>
        private void WriteHardwareMessageToSerialPort(HardwareMessage message)
        {
            lock (this.comPadlock)
            {
                this.serialPort.Write(message, 0, HardwareMessage.MessageLength);
            }
        }

        /// <summary>
        /// State is set before the event and the optional callback run, so both see the new values.
        /// </summary>
        private void ReceiveStatusUpdate(IEasirespondDevice easirespondDevice, HardwareMessage message, Action<IEasirespondDevice> updatedCallback)
        {
            var statusMessage = new StatusUpdateMessage(message);
            this.IsErrored = statusMessage.IsErrored;
            this.Channel = statusMessage.Channel;
            this.ReceiverMode = statusMessage.ReceiverMode;
            this.OnStatusUpdated();
            if (updatedCallback != null)
            {
                updatedCallback(easirespondDevice);
            }
        }

        private void OnStatusUpdated()
        {
            var handler = this.StatusUpdated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
