/*
 * Drives the plugin through a stub receiver to check how handset button presses become vote
 * answers. The vote tests initialise from the COM port file, log handset 1 in, start a vote and
 * wait for a SetMode frame with value 3 before pressing keys. They then check the Pressed and
 * Joined events and the log gathered by PluginHarness. The last test checks the plugin's
 * answer-to-button mapping with no receiver traffic.
 */
using System.Linq;
using GARMEREL.Response.Hardware;
using ReceiverStub;
using Xunit;
using Answers = GARMEREL.Response.Hardware.HandsetResponseTypes;

public class VoteTests : PluginHarness
{
    [Theory]
    [InlineData(SessionType.Letters, "NoResponse A B C D E F")]
    [InlineData(SessionType.Numbers, "NoResponse One Two Three Four Five Six")]
    [InlineData(SessionType.TrueFalse, "NoResponse True False NoResponse NoResponse NoResponse NoResponse")]
    public void EachButtonGivesItsAnswerInAVote(SessionType sessionType, string answers)
    {
        InitialiseFromComPortTxt();
        Receiver.Login(1, 150);
        Plugin.StartVote(new VotingSession(sessionType));
        WaitForFrame(MessageType.SetMode, 3);

        // One at a time: the device can reorder frames that arrive together, and refuses older
        // packet numbers.
        for (var button = HardwareButton.CentreLogo; button <= HardwareButton.GreenDiamond; button++)
        {
            Receiver.Key(1, button);
            // The wait expects the enum value plus one presses, so CentreLogo must be value 0 and
            // each button must give exactly one Pressed event.
            WaitFor(() => Count(Pressed) == (int)button + 1);
        }

        // Keeps the text after the first dot of each response's string form, which is the bare
        // answer the expected string lists.
        Assert.Equal(answers, string.Join(" ", Pressed.Select(e => e.Response.ToString().Split('.')[1])));
        Assert.All(Pressed, e => Assert.Equal("1 (battery 65%)", e.Handset.ToString()));
    }

    [Fact]
    public void OnlyNewPressesDuringAVoteCount()
    {
        var session = new VotingSession(SessionType.Letters);
        InitialiseFromComPortTxt();
        Receiver.Login(1, 150);
        WaitFor(() => Count(Joined) == 1);
        Receiver.Key(1, HardwareButton.BlueCircle);
        // This press comes before any vote, so it is only logged and must not appear in Pressed.
        WaitFor(() => Log.Lines.Count(l => l == "Received keypress") == 1);

        Plugin.StartVote(session);
        WaitForFrame(MessageType.SetMode, 3);
        Receiver.Key(1, HardwareButton.BlueCircle);
        WaitFor(() => Count(Pressed) == 1);
        // A raw OrangeSquare key-press frame; the final assert shows it gives no answer.
        Receiver.SendNumbered(MessageType.HandsetKeyPress, 0, 0, 0, 1, 150, 1, (byte)HardwareButton.OrangeSquare);
        Receiver.Key(1, HardwareButton.PurpleTriangle);
        WaitFor(() => Count(Pressed) == 2);
        Plugin.EndVote(session);
        WaitForFrame(MessageType.SetMode, 1);
        // After EndVote the press is still received and logged, but adds no answer.
        Receiver.Key(1, HardwareButton.RedStar);
        WaitFor(() => Log.Lines.Count(l => l == "Received keypress") == 4);

        Plugin.StartVote(new VotingSession(SessionType.Numbers));
        // The first vote already caused one SetMode 3 frame, so the new vote is seen only once a
        // second one arrives.
        WaitFor(() => Receiver.Received.Count(Is(MessageType.SetMode, 3)) >= 2);
        Receiver.Key(1, HardwareButton.YellowHexagon);
        WaitFor(() => Count(Pressed) == 3);

        Assert.Equal(new[] { Answers.Letters.A, Answers.Letters.C, Answers.Numbers.Five }, Pressed.Select(e => e.Response));
    }

    [Fact]
    public void PhysicalButtonsForEachSessionType()
    {
        Assert.Same(Answers.FilledShapes.Triangle, Plugin.GetPhysicalButton(Answers.Letters.C, SessionType.Letters));
        Assert.Same(Answers.FilledShapes.Diamond, Plugin.GetPhysicalButton(Answers.Numbers.Six, SessionType.Numbers));
        Assert.Same(Answers.FilledShapes.Square, Plugin.GetPhysicalButton(Answers.TrueFalse.False, SessionType.TrueFalse));
        // An answer from another session type, or any answer in an undefined session, maps to no
        // button.
        Assert.Same(Answers.Misc.NoResponse, Plugin.GetPhysicalButton(Answers.Letters.C, SessionType.TrueFalse));
        Assert.Same(Answers.Misc.NoResponse, Plugin.GetPhysicalButton(Answers.Letters.A, SessionType.Undefined));
        Assert.False(Plugin.SupportsSessionType(SessionType.Undefined));
        Assert.True(new[] { SessionType.Letters, SessionType.Numbers, SessionType.TrueFalse }.All(Plugin.SupportsSessionType));
    }
}
