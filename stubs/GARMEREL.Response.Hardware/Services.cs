// Stand-in for the host program's SDK: the logging and configuration services that the host
// hands to a plug-in through MEF imports.
namespace GARMEREL.Response.Hardware.Logging
{
    using System.ComponentModel.Composition;

    public enum Category
    {
        Device,
    }

    public enum Priority
    {
        High,
    }

    public class LogMessage
    {
        public LogMessage(string text, Category category, Priority priority)
        {
            Text = text;
            Category = category;
            Priority = priority;
        }

        public string Text { get; private set; }
        public Category Category { get; private set; }
        public Priority Priority { get; private set; }
    }

    public interface ILoggingService
    {
        void Log(LogMessage message);
    }

    public sealed class ImportLoggingServiceAttribute : ImportAttribute
    {
        public ImportLoggingServiceAttribute() : base(typeof(ILoggingService)) { }
    }
}

namespace GARMEREL.Response.Hardware.Configuration
{
    using System.ComponentModel.Composition;

    /// <summary>
    /// Keeps one configuration text for each provider, under the provider's Identifier.
    /// </summary>
    public interface IConfigurationService
    {
        string LoadConfiguration(IHardwareProvider provider);
        void SaveConfiguration(IHardwareProvider provider, string configuration);
    }

    /// <summary>
    /// An optional import: a host without a configuration service leaves the property null.
    /// </summary>
    public sealed class ImportConfigurationServiceAttribute : ImportAttribute
    {
        public ImportConfigurationServiceAttribute() : base(typeof(IConfigurationService))
        {
            AllowDefault = true;
        }
    }
}
