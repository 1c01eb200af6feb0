/*
 * Checks the device's building blocks without a receiver: how HardwareMessage lays out and parses
 * a frame, how PortConfiguration reads config strings, which handset sequence numbers
 * HandsetSequenceNumberTracker accepts, how battery bytes become percentages, and that the hub
 * stops delivering once a token is disposed.
 */
using System;
using System.Collections.Generic;
using GARMEREL.Response.HardwareShims.Easirespond.Device;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Data;
using GARMEREL.Response.HardwareShims.Easirespond.Device.Messages;
using TinyMessenger;
using TinyMessenger.Messages;
using Xunit;

public class RuleTests
{
    [Fact]
    public void HardwareMessageBytesFollowTheFrameLayoutAndParseBack()
    {
        var parameters = new Parameters { Parameter0 = 0x11, Parameter8 = 0x22 };
        // HardwareMessage converts to a byte array, and back at the line parsed = bytes.
        byte[] bytes = new HardwareMessage(MessageType.SetMode, (SequenceNumber)0x0102u, parameters);

        // Start byte 1, checksum, type 5 for SetMode, sequence 0x0102 high byte first, sixteen
        // parameters (Parameter8 at byte 13), end byte 2; the checksum is zeroed so the
        // expectation need not spell it out.
        Assert.Equal(new byte[] { 1, 0, 5, 1, 2, 0x11, 0, 0, 0, 0, 0, 0, 0, 0x22, 0, 0, 0, 0, 0, 0, 0, 2 }, Replace(bytes, 1, 0));
        // 0xFF less the sum of the other bytes: 1 + 5 + 1 + 2 + 0x11 + 0x22 + 2 = 62, so 193.
        Assert.Equal(0xFF - (1 + 5 + 1 + 2 + 0x11 + 0x22 + 2), bytes[1]);
        HardwareMessage parsed = bytes;
        Assert.True(parsed.ChecksumValid);
        Assert.Equal(MessageType.SetMode, parsed.MessageType);
        Assert.Equal(0x0102u, (uint)parsed.SequenceNumber);
        Assert.Equal(0x22, parsed.Parameters.Parameter8);
        // A changed parameter byte with the old checksum still parses, but ChecksumValid reports
        // the mismatch.
        parsed = Replace(bytes, 6, 9);
        Assert.False(parsed.ChecksumValid);
    }

    /// <summary>
    /// A start byte of 2, an end byte of 1 or a type byte of 99 must each make the conversion
    /// throw.
    /// </summary>
    [Theory]
    [InlineData(0, 2)]
    [InlineData(21, 1)]
    [InlineData(2, 99)]
    public void HardwareMessageRefusesAMisalignedOrUnknownFrame(int position, byte value)
    {
        byte[] bytes = new HardwareMessage(MessageType.Ack, (SequenceNumber)1u, Parameters.Empty);
        Assert.Throws<ArgumentException>(() => { HardwareMessage parsed = Replace(bytes, position, value); });
    }

    [Fact]
    public void PortConfigurationStrings()
    {
        // With no baud rate given, 230400 is used.
        Assert.Equal(230400, PortConfiguration.FromConfigString("COM3").BaudRate);
        Assert.Same(PortConfiguration.Unknown, PortConfiguration.FromConfigString("COM3|abc"));
        Assert.Same(PortConfiguration.Unknown, PortConfiguration.FromConfigString("COM3|1|2"));
        // Unknown's own config string parses back to the same Unknown instance.
        Assert.Same(PortConfiguration.Unknown, PortConfiguration.FromConfigString(PortConfiguration.Unknown.ToConfigString()));
        var parsed = PortConfiguration.FromConfigString(new PortConfiguration("/dev/pts/3", 256000).ToConfigString());
        Assert.Equal("/dev/pts/3", parsed.PortName);
        Assert.Equal(256000, parsed.BaudRate);
    }

    /// <summary>
    /// A fresh tracker, not the shared Instance; the first call with last seeds handset 7, and the
    /// second call with next is the one checked: 250 then 3 counts as a wrap, 100 then 3 and a
    /// repeat do not.
    /// </summary>
    [Theory]
    [InlineData(250u, 3u, true)]
    [InlineData(100u, 3u, false)]
    [InlineData(250u, 250u, false)]
    [InlineData(3u, 4u, true)]
    public void TrackerAcceptsOnlyNewerNumbersOrAWrap(uint last, uint next, bool accepted)
    {
        var tracker = new HandsetSequenceNumberTracker();
        tracker.UpdateSequenceNumber(7, last);
        Assert.Equal(accepted, tracker.UpdateSequenceNumber(7, next));
    }

    [Theory]
    [InlineData(104, 0)]
    [InlineData(150, 65)]
    [InlineData(175, 100)]
    public void BatteryPercentageFromTheBatteryByte(byte battery, int percentage)
    {
        Assert.Equal(percentage, VoltageConverter.PercentageFromParameter(battery));
    }

    [Fact]
    public void TheHubDeliversUntilTheTokenIsDisposed()
    {
        var hub = new TinyMessengerHub();
        var delivered = new List<HandsetJoinedMessage>();
        var token = hub.Subscribe<HandsetJoinedMessage>(delivered.Add);
        var message = new HandsetJoinedMessage(this, 1, 65);

        hub.Publish(message);
        // Disposing the token is expected to end the subscription, so only the first message is
        // delivered.
        token.Dispose();
        hub.Publish(new HandsetJoinedMessage(this, 2, 65));

        Assert.Equal(new[] { message }, delivered);
    }

    /// <summary>
    /// Changes a copy, so the original bytes stay intact for the later checks in the same test.
    /// </summary>
    private static byte[] Replace(byte[] bytes, int position, byte value)
    {
        var copy = (byte[])bytes.Clone();
        copy[position] = value;
        return copy;
    }
}
