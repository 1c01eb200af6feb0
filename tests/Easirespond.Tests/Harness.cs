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

/// <summary>
/// Keeps only each message's text, so tests can check for an exact logged line with Contains.
/// </summary>
public sealed class ListLoggingService : ILoggingService
{
    private readonly List<string> lines = new List<string>();

    public string[] Lines { get { lock (lines) { return lines.ToArray(); } } }

    public void Log(LogMessage message)
    {
        lock (lines) { lines.Add(message.Text); }
    }
}

/// <summary>
/// Ignores the provider and holds one text for all; Text is null until a test sets it or the
/// plug-in saves.
/// </summary>
public sealed class MemoryConfigurationService : IConfigurationService
{
    public string Text { get; set; }

    public string LoadConfiguration(IHardwareProvider provider) { return Text; }

    public void SaveConfiguration(IHardwareProvider provider, string configuration) { Text = configuration; }
}

/// <summary>
/// A receiver stand-in in the same process, and waits with a timeout.
/// </summary>
public abstract class ReceiverHarness : IDisposable
{
    protected readonly Receiver Receiver = new Receiver();

    /// <summary>
    /// The condition is tried before the clock is checked, so one that already holds returns at
    /// once; otherwise it is polled every 10 ms and false is returned once the time has passed.
    /// </summary>
    public static bool Within(int milliseconds, Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > milliseconds)
            {
                return false;
            }
            Thread.Sleep(10);
        }
        return true;
    }

    public static void WaitFor(Func<bool> condition, int milliseconds = 5000)
    {
        Assert.True(Within(milliseconds, condition), "timed out");
    }

    /// <summary>
    /// Matches the type and only the leading parameters given: Is(SetMode, 2) accepts any SetMode
    /// frame whose first parameter is 2, and with no parameters any frame of the type matches.
    /// </summary>
    public static Func<Frame, bool> Is(MessageType type, params byte[] parameters)
    {
        return frame => frame.Type == type && frame.Parameters.Take(parameters.Length).SequenceEqual(parameters);
    }

    protected void WaitForFrame(MessageType type, params byte[] parameters)
    {
        WaitFor(() => Receiver.Received.Any(Is(type, parameters)));
    }

    protected static int Count<T>(List<T> events)
    {
        lock (events) { return events.Count; }
    }

    public virtual void Dispose()
    {
        Receiver.Dispose();
    }
}

/// <summary>
/// A Plugin joined to the receiver stand-in; its events are collected as they come.
/// </summary>
public abstract class PluginHarness : ReceiverHarness
{
    /// <summary>
    /// Path of ComPort.txt in the folder of the plug-in's assembly.
    /// </summary>
    protected static readonly string ComPortFile = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "ComPort.txt");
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

    protected void InitialiseFromComPortTxt()
    {
        // Port name and baud rate joined by a pipe, the same form PortConfiguration reads.
        File.WriteAllText(ComPortFile, Receiver.PortName + "|230400");
        Plugin.Initialise();
        WaitForFrame(MessageType.ClearBuffer);
    }

    public override void Dispose()
    {
        // Shutdown is called even when a test has already called it.
        Plugin.Shutdown();
        File.Delete(ComPortFile);
        base.Dispose();
    }
}
