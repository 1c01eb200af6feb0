using System.Linq;
using GARMEREL.Response.Hardware;
using ReceiverStub;
using TinyMessenger;
using TinyMessenger.Messages;
using Xunit;

public class PluginTests : PluginHarness
{
    [Fact]
    public void InitialiseFromComPortTxtOpensTheDeviceAndSavesThePort()
    {
        InitialiseFromComPortTxt();

        Assert.True(Receiver.PortOpen);
        // The port taken from ComPort.txt is saved through the configuration service in the same
        // text form.
        Assert.Equal(Receiver.PortName + "|230400", Configuration.Text);
    }

    [Fact]
    public void InitialiseWithoutComPortTxtUsesTheSavedConfiguration()
    {
        // With ComPort.txt deleted by the harness, this saved text is the only place the plug-in
        // can find the port.
        Configuration.Text = Receiver.PortName + "|230400";

        Plugin.Initialise();

        WaitForFrame(MessageType.ClearBuffer);
        Assert.Contains("Device found.", Log.Lines);
    }

    [Fact]
    public void WithoutReceiverOrConfigurationServiceNothingIsSent()
    {
        // No ComPort.txt and no configuration service, so no device is found and none of the
        // following calls should write a frame.
        Plugin.ConfigurationService = null;

        Plugin.Initialise();
        Plugin.StartAcquire();
        Plugin.StartVote(new VotingSession(SessionType.Letters));
        Plugin.ExecuteCommand("HANDSET_POWER_OFF", null);

        Assert.Contains("Unable to find device", Log.Lines);
        Assert.Empty(Receiver.Received);
    }

    [Fact]
    public void HandsetsJoinOnceEachDuringAcquisition()
    {
        var hubMessages = 0;
        // Messenger.Instance is shared, so the using block ends the subscription before the next
        // test runs.
        using (Messenger.Instance.Subscribe<HandsetJoinedMessage>(m => hubMessages++))
        {
            InitialiseFromComPortTxt();
            Plugin.StartAcquire();
            // A SetMode frame whose first parameter is 2 must have gone out before the logins.
            WaitForFrame(MessageType.SetMode, 2);

            Receiver.Login(1, 150);
            WaitFor(() => Count(Joined) == 1);
            Receiver.Login(2, 175);
            WaitFor(() => Count(Joined) == 2);
            Receiver.Login(1, 150);
            // The hub counts every login, the repeat of handset 1 included, so waiting for 3
            // ensures the repeat has been handled before Joined is checked.
            WaitFor(() => hubMessages == 3);

            Assert.Equal(2, Count(Joined));
            // Battery bytes 150 and 175 become 65% and 100%.
            Assert.Equal(new[] { "1 (battery 65%)", "2 (battery 100%)" }, Joined.Select(e => e.Handset.ToString()));
            Assert.Equal(new[] { "1", "2" }, Plugin.Handsets.Select(h => h.Id));
            // Each ConfirmLogin carries the handset's uid in its first four parameters.
            WaitForFrame(MessageType.ConfirmLogin, 0, 0, 0, 1);
            WaitForFrame(MessageType.ConfirmLogin, 0, 0, 0, 2);
        }
    }

    [Fact]
    public void OnlyAJoinedHandsetPoweringOffLeaves()
    {
        InitialiseFromComPortTxt();
        Receiver.Login(1, 150);
        Receiver.Login(2, 150);
        WaitFor(() => Count(Joined) == 2);

        // Handset 9 never joined, so its power-off should raise no event; the second Off(1) should
        // not either.
        Receiver.Off(9);
        Receiver.Off(1);
        WaitFor(() => Count(Left) == 1);
        Receiver.Off(1);
        Receiver.Off(2);
        WaitFor(() => Count(Left) == 2);

        Assert.Equal(new[] { "1", "2" }, Left.Select(e => e.Handset.Id));
        Assert.Empty(Plugin.Handsets);
    }

    [Fact]
    public void PowerOffBroadcastsPoweroffThenDefault()
    {
        InitialiseFromComPortTxt();

        Assert.False(Plugin.CommandSupported("HANDSET_POWER_ON", null));
        Assert.True(Plugin.CommandSupported("HANDSET_POWER_OFF", null));
        Plugin.ExecuteCommand("HANDSET_POWER_OFF", null);

        // Waits for the second broadcast, whose first parameter is 0, the one after the power-off.
        WaitForFrame(MessageType.BroadcastCommand, 0);
        // Distinct: the device resends a message whose ack came before it was registered.
        Assert.Equal(new byte[] { 1, 0 }, Receiver.Received.Where(f => f.Type == MessageType.BroadcastCommand).Select(f => f.Parameters[0]).Distinct());
    }

    [Fact]
    public void ShutdownClearsTheReceiverAndClosesThePort()
    {
        InitialiseFromComPortTxt();
        // Counts the ClearBuffer frames from Initialise so the one from Shutdown can be told
        // apart.
        var clearBuffers = Receiver.Received.Count(f => f.Type == MessageType.ClearBuffer);

        Plugin.Shutdown();

        WaitFor(() => Receiver.Received.Count(f => f.Type == MessageType.ClearBuffer) > clearBuffers && !Receiver.PortOpen);
    }
}
