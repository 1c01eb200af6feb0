// Stand-in for the host program: composes the plug-in through MEF from its assembly, hands it a
// console logging service and a file configuration service, prints what the plug-in reports and
// makes one host call per typed command.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using GARMEREL.Response.Hardware;
using GARMEREL.Response.Hardware.Configuration;
using GARMEREL.Response.Hardware.Logging;
using TinyMessenger;
using TinyMessenger.Messages;
using HandsetResponse = GARMEREL.Response.Hardware.HandsetResponseTypes.HandsetResponse;

const string Commands = "Commands: init, acquire, endacquire, vote <SessionType>, endvote, handsets, button <SessionType> <answer>, poweroff, shutdown, quit";
var folder = AppContext.BaseDirectory;
var container = new CompositionContainer(new AssemblyCatalog(Path.Combine(folder, "Easirespond.dll")));
container.ComposeExportedValue<ILoggingService>(new ConsoleLoggingService());
container.ComposeExportedValue<IConfigurationService>(new FileConfigurationService(folder));
var provider = container.GetExportedValue<IHardwareProvider>();
var controller = (IHardwareController)provider;
Console.WriteLine("{0} by {1}, {2}", provider.Name, provider.Manufacturer, provider.Identifier);
Console.WriteLine("Capabilities: " + provider.Capabilities);
controller.HandsetJoined += (sender, e) => Console.WriteLine("HandsetJoined " + e.Handset);
controller.HandsetLeft += (sender, e) => Console.WriteLine("HandsetLeft " + e.Handset);
controller.ButtonPressed += (sender, e) => Console.WriteLine("ButtonPressed " + e.Handset + ": " + e.Response);
Messenger.Instance.Subscribe<HandsetJoinedMessage>(m => Console.WriteLine("HandsetJoinedMessage {0} (battery {1}%)", m.Uid, m.BatteryPercentage));
Console.WriteLine(Commands);

VotingSession session = null;
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words.Length > 0 ? words[0] : string.Empty)
        {
            case "init":
                controller.Initialise();
                break;
            case "acquire":
                controller.StartAcquire();
                break;
            case "endacquire":
                controller.EndAcquire();
                break;
            case "vote":
                session = new VotingSession(Enum.Parse<SessionType>(words[1], true));
                controller.StartVote(session);
                break;
            case "endvote":
                controller.EndVote(session);
                break;
            case "handsets":
                Console.WriteLine("Handsets: " + string.Join(", ", controller.Handsets));
                break;
            case "button":
                var sessionType = Enum.Parse<SessionType>(words[1], true);
                // Answers are named as in HandsetResponseTypes, such as C, Three or True.
                var answer = typeof(HandsetResponseTypes).GetNestedTypes()
                    .Select(t => t.GetField(words[2])?.GetValue(null)).OfType<HandsetResponse>().FirstOrDefault();
                Console.WriteLine("{0} supported: {1}", sessionType, controller.SupportsSessionType(sessionType));
                Console.WriteLine(answer == null ? "No such answer" : "Physical button: " + controller.GetPhysicalButton(answer, sessionType));
                break;
            case "poweroff":
                if (controller.CommandSupported("HANDSET_POWER_OFF", null))
                {
                    controller.ExecuteCommand("HANDSET_POWER_OFF", null);
                }
                break;
            case "shutdown":
                controller.Shutdown();
                break;
            case "quit":
                return;
            default:
                Console.WriteLine(Commands);
                continue;
        }
        Console.WriteLine("done: " + line.Trim());
    }
    catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException)
    {
        Console.WriteLine("Could not read that: " + e.Message);
    }
}

internal sealed class ConsoleLoggingService : ILoggingService
{
    public void Log(LogMessage message)
    {
        Console.WriteLine("log [{0}/{1}] {2}", message.Category, message.Priority, message.Text);
    }
}

/// <summary>
/// Keeps each provider's configuration text in a file named after its Identifier.
/// </summary>
internal sealed class FileConfigurationService : IConfigurationService
{
    private readonly string folder;

    public FileConfigurationService(string folder)
    {
        this.folder = folder;
    }

    public string LoadConfiguration(IHardwareProvider provider)
    {
        var file = FileFor(provider);
        return File.Exists(file) ? File.ReadAllText(file) : null;
    }

    public void SaveConfiguration(IHardwareProvider provider, string configuration)
    {
        File.WriteAllText(FileFor(provider), configuration);
    }

    private string FileFor(IHardwareProvider provider)
    {
        return Path.Combine(folder, provider.Identifier + ".config");
    }
}
