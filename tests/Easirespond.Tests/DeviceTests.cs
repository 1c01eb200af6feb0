using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GARMEREL.Response.HardwareShims.Easirespond.Device;
using GARMEREL.Response.HardwareShims.Easirespond.Device.MessageHandlers;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;
using ReceiverStub;
using Xunit;
using ReceiverMessage = ReceiverStub.MessageType;
using Events = GARMEREL.Response.HardwareShims.Easirespond.Device.Events;

/// <summary>
/// EasirespondDevice over SerialPortWrapper on the receiver stand-in's port, joined as Plugin joins
/// them. Frames that must be handled in order go out in one write: the device can reorder frames
/// that it reads on different timer ticks.
/// </summary>
public class DeviceTests : ReceiverHarness
{
    private readonly SerialPortWrapper port;
    private readonly EasirespondDevice device;
    /// <summary>
    /// Uids from HandsetLeft, in the order the device raised them; the handlers add under a lock
    /// and Count reads under the same lock while the test polls.
    /// </summary>
    private readonly List<uint> left = new List<uint>();
    private readonly List<Events.KeyPressedEventArgs> keys = new List<Events.KeyPressedEventArgs>();

    public DeviceTests()
    {
        port = new SerialPortWrapper(Receiver.PortName, 230400);
        device = new EasirespondDevice(port, MessageHandlersFactory.GetHandlers(), HandsetSequenceNumberTracker.Instance);
        device.HandsetLeft += (sender, e) => { lock (left) left.Add(e.Uid); };
        device.KeyPressed += (sender, e) => { lock (keys) keys.Add(e); };
        device.Initialise();
        WaitForFrame(ReceiverMessage.ClearBuffer);
    }

    [Fact]
    public void UpdateStatusReadsTheReceiversStatusAck()
    {
        Receiver.Channel = 0x010204;
        var updated = 0;
        IEasirespondDevice called = null;
        device.StatusUpdated += (sender, e) => updated++;

        device.SendMessage(new SetModeMessage(ReceiverMode.Login));
        device.UpdateStatus(d => called = d);

        WaitFor(() => called != null);
        WaitForFrame(ReceiverMessage.InquireStatus);
        Assert.Same(device, called);
        Assert.Equal(1, updated);
        Assert.Equal(ReceiverMode.Login, device.ReceiverMode);
        Assert.Equal(0x010204u, device.Channel);
        Assert.False(device.IsErrored);
    }

    [Fact]
    public void AnUnacknowledgedMessageIsResentThenTheDeviceShutsDown()
    {
        Receiver.Acknowledge = false;
        var watch = Stopwatch.StartNew();

        device.SendMessage(new InquireStatusMessage());

        // With acks off, the second InquireStatus is the first resend; the time window checks it
        // waits roughly half a second rather than resending at once.
        WaitFor(() => Receiver.Received.Count(f => f.Type == ReceiverMessage.InquireStatus) == 2);
        Assert.InRange(watch.ElapsedMilliseconds, 500, 2000);
        // 8000 ms, not the default 5000, because the port is expected to close between 4 and 6
        // seconds after the send.
        WaitFor(() => !port.IsOpen && Receiver.Received.Last().Type == ReceiverMessage.ClearBuffer, 8000);
        Assert.InRange(watch.ElapsedMilliseconds, 4000, 6000);
        // Resent about every 500 ms, not on every 50 ms tick.
        Assert.InRange(Receiver.Received.Count(f => f.Type == ReceiverMessage.InquireStatus), 2, 9);
    }

    [Fact]
    public void FramesWithABadChecksumOrOutOfTurnAreNotHandled()
    {
        // Frame 1 from uid 1 is handled normally, so the device's last accepted number is now 1.
        Receiver.Off(1);
        WaitFor(() => Count(left) == 1);
        // Frame number 2 for uid 2, with its checksum byte bumped so it no longer matches.
        var corrupt = Receiver.BuildFrame(ReceiverMessage.HandsetPoweredOff, 2, 0, 0, 0, 2);
        corrupt[1]++;

        Receiver.Send(corrupt);
        WaitFor(() => Receiver.Received.Any(f => f.Type == ReceiverMessage.Ack && f.Number == 2 && f.Parameters[0] == (byte)AckReturnCode.ChecksumFailed));
        // Written in one write so the device sees them in this order: number 1 is old, number 3 is
        // too far ahead, and only number 2 (uid 5) follows frame 1 in turn.
        Receiver.Send(Receiver.BuildFrame(ReceiverMessage.HandsetPoweredOff, 1, 0, 0, 0, 3) // repeats the last number
            .Concat(Receiver.BuildFrame(ReceiverMessage.HandsetPoweredOff, 3, 0, 0, 0, 4)) // skips one ahead
            .Concat(Receiver.BuildFrame(ReceiverMessage.HandsetPoweredOff, 2, 0, 0, 0, 5)).ToArray());
        WaitFor(() => Count(left) == 2);

        Assert.Equal(new uint[] { 1, 5 }, left);
        // Only frames 1 and 2 get a Success ack: the repeated and the skipped frame get none.
        Assert.Equal(new[] { 1, 2 }, Receiver.Received.Where(Is(ReceiverMessage.Ack, (byte)AckReturnCode.Success)).Select(f => (int)f.Number));
    }

    [Fact]
    public void AfterAFrameWithAWrongStartByteTheNextGoodFrameIsHandled()
    {
        var misaligned = Receiver.BuildFrame(ReceiverMessage.HandsetPoweredOff, 1, 0, 0, 0, 6);
        // Any start byte other than 1 leaves the device to find the next frame itself.
        misaligned[0] = 9;
        var good = Receiver.BuildFrame(ReceiverMessage.HandsetPoweredOff, 1, 0, 0, 0, 7);

        Receiver.Send(misaligned);
        // As the receiver would, the good frame is sent again until acknowledged, since it may be
        // discarded with the misaligned one.
        for (var tries = 0; ; tries++)
        {
            Assert.True(tries < 10, "never acknowledged");
            Receiver.Send(good);
            // Within returns false on timeout instead of failing, so the loop can send the good
            // frame again.
            if (Within(300, () => Receiver.Received.Any(Is(ReceiverMessage.Ack))))
            {
                break;
            }
        }

        WaitFor(() => Count(left) == 1);
        Assert.Equal(7u, left.Single());
    }

    [Fact]
    public void AfterASubscriberThrowsLaterFramesAreStillHandled()
    {
        // Added after the recording handler, so uid 1 is still recorded before this one throws.
        device.HandsetLeft += (sender, e) => throw new System.InvalidOperationException();

        Receiver.Off(1);
        WaitFor(() => Count(left) == 1);
        Receiver.Off(2);

        WaitFor(() => Count(left) == 2);
    }

    [Fact]
    public void AKeepAliveUsesUpItsPacketNumber()
    {
        device.SendMessage(new SetModeMessage(ReceiverMode.Normal));
        // Waits for the SetMode frame whose first parameter is 3 before any handset frames go out.
        WaitForFrame(ReceiverMessage.SetMode, 3);

        // A keep-alive and a key press share packet number 1 for uid 1, so only the second key
        // press, with packet 2, should reach KeyPressed; battery byte 150 gives 65 percent.
        Receiver.Send(Receiver.BuildFrame(ReceiverMessage.HandsetKeepAlive, 0, 0, 0, 0, 1, 150, 1)
            .Concat(Receiver.BuildFrame(ReceiverMessage.HandsetKeyPress, 1, 0, 0, 0, 1, 150, 1, (byte)HardwareButton.BlueCircle))
            .Concat(Receiver.BuildFrame(ReceiverMessage.HandsetKeyPress, 2, 0, 0, 0, 1, 150, 2, (byte)HardwareButton.OrangeSquare)).ToArray());

        WaitFor(() => Count(keys) == 1);
        WaitFor(() => Receiver.Received.Count(Is(ReceiverMessage.Ack)) == 2);
        Assert.Equal(Events.HardwareButton.OrangeSquare, keys.Single().HardwareButton);
        Assert.Equal(65, keys.Single().BatteryPercentage);
    }

    public override void Dispose()
    {
        // The device is disposed before base.Dispose closes the pseudo-terminal it reads and
        // writes.
        device.Dispose();
        base.Dispose();
    }
}
