using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GARMEREL.Response.Hardware;
using GARMEREL.Response.Hardware.Configuration;
using GARMEREL.Response.Hardware.Logging;
using GARMEREL.Response.HardwareShims.Easirespond;
using ReceiverStub;
using Xunit;

// The tests share ComPort.txt and static instances, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class ListLoggingService : ILoggingService
{
    private readonly List<string> lines = new List<string>();

    public string[] Lines { get { lock (lines) { return lines.ToArray(); } } }

    public void Log(LogMessage message)
    {
        lock (lines) { lines.Add(message.Text); }
    }
}

public sealed class MemoryConfigurationService : IConfigurationService
{
    public string Text { get; set; }

    public string LoadConfiguration(IHardwareProvider provider) { return Text; }

    public void SaveConfiguration(IHardwareProvider provider, string configuration) { Text = configuration; }
}

/// <summary>
/// A Plugin with a receiver stand-in in the same process; events are collected as they come.
/// </summary>
public abstract class PluginHarness : IDisposable
{
    protected static readonly string ComPortFile = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "ComPort.txt");
    protected readonly Receiver Receiver = new Receiver();
    protected readonly Plugin Plugin = new Plugin();
    protected readonly ListLoggingService Log = new ListLoggingService();
    protected readonly MemoryConfigurationService Configuration = new MemoryConfigurationService();
    protected readonly List<HandsetEventArgs> Joined = new List<HandsetEventArgs>();
    protected readonly List<HandsetEventArgs> Left = new List<HandsetEventArgs>();
    protected readonly List<HandsetResponseEventArgs> Pressed = new List<HandsetResponseEventArgs>();

    protected PluginHarness()
    {
        File.Delete(ComPortFile);
        Plugin.LoggingService = Log;
        Plugin.ConfigurationService = Configuration;
        Plugin.HandsetJoined += (sender, e) => { lock (Joined) Joined.Add(e); };
        Plugin.HandsetLeft += (sender, e) => { lock (Left) Left.Add(e); };
        Plugin.ButtonPressed += (sender, e) => { lock (Pressed) Pressed.Add(e); };
    }

    public static void WaitFor(Func<bool> condition, int milliseconds = 5000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
            Thread.Sleep(10);
        }
    }

    public static Func<Frame, bool> Is(MessageType type, params byte[] parameters)
    {
        return frame => frame.Type == type && frame.Parameters.Take(parameters.Length).SequenceEqual(parameters);
    }

    protected void WaitForFrame(MessageType type, params byte[] parameters)
    {
        WaitFor(() => Receiver.Received.Any(Is(type, parameters)));
    }

    protected void InitialiseFromComPortTxt()
    {
        File.WriteAllText(ComPortFile, Receiver.PortName + "|230400");
        Plugin.Initialise();
        WaitForFrame(MessageType.ClearBuffer);
    }

    protected int Count<T>(List<T> events)
    {
        lock (events) { return events.Count; }
    }

    public void Dispose()
    {
        Plugin.Shutdown();
        File.Delete(ComPortFile);
        Receiver.Dispose();
    }
}
