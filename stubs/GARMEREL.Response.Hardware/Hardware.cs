// Stand-in for the host program's SDK (GARMEREL.Response.Hardware): the provider and controller
// interfaces, the MEF export attribute and the types that pass between the host and a plug-in.
namespace GARMEREL.Response.Hardware
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using HandsetResponse = HandsetResponseTypes.HandsetResponse;

    public interface IHardwareProvider
    {
        Guid Identifier { get; }
        string Name { get; }
        string Manufacturer { get; }
        Capabilities Capabilities { get; }
        bool IsConfigured { get; }
        void Configure();
    }

    public interface IHardwareController
    {
        event HandsetEventHandler HandsetJoined;
        event HandsetEventHandler HandsetLeft;
        event HandsetResponseEventHandler ButtonPressed;
        IEnumerable<Handset> Handsets { get; }
        void Initialise();
        void Shutdown();
        void StartAcquire();
        void EndAcquire();
        void StartVote(VotingSession session);
        void EndVote(VotingSession session);
        HandsetResponse GetPhysicalButton(HandsetResponse requiredResponse, SessionType sessionType);
        bool SupportsSessionType(SessionType sessionType);
        bool CommandSupported(string command, object parameter);
        void ExecuteCommand(string command, object parameter);
    }

    /// <summary>
    /// Exports a class as an IHardwareProvider, with its identifier, manufacturer and name as metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ExportHardwareProviderAttribute : ExportAttribute
    {
        public ExportHardwareProviderAttribute(string identifier, string manufacturer, string name)
            : base(typeof(IHardwareProvider))
        {
            Identifier = identifier;
            Manufacturer = manufacturer;
            Name = name;
        }

        public string Identifier { get; private set; }
        public string Manufacturer { get; private set; }
        public string Name { get; private set; }
    }

    public class Capabilities
    {
        public Capabilities(bool supportsTextResponses, bool reportsBatteryLevel, int buttonCount, params HandsetResponse[] buttons)
        {
            SupportsTextResponses = supportsTextResponses;
            ReportsBatteryLevel = reportsBatteryLevel;
            ButtonCount = buttonCount;
            Buttons = buttons;
        }

        public bool SupportsTextResponses { get; private set; }
        public bool ReportsBatteryLevel { get; private set; }
        public int ButtonCount { get; private set; }
        public HandsetResponse[] Buttons { get; private set; }

        public override string ToString()
        {
            return string.Format("text responses: {0}, battery level: {1}, {2} buttons: {3}", SupportsTextResponses, ReportsBatteryLevel, ButtonCount, string.Join(", ", (object[])Buttons));
        }
    }

    public class Handset
    {
        /// <summary>
        /// A battery percentage of -1 means no level was reported.
        /// </summary>
        public Handset(string id) : this(id, -1) { }

        public Handset(string id, int batteryPercentage)
        {
            Id = id;
            BatteryPercentage = batteryPercentage;
        }

        public string Id { get; private set; }
        public int BatteryPercentage { get; private set; }

        public override string ToString()
        {
            return BatteryPercentage < 0 ? Id : string.Format("{0} (battery {1}%)", Id, BatteryPercentage);
        }
    }

    public class HandsetEventArgs : EventArgs
    {
        public HandsetEventArgs(Handset handset)
        {
            Handset = handset;
        }

        public Handset Handset { get; private set; }
    }

    public delegate void HandsetEventHandler(object sender, HandsetEventArgs e);

    public class HandsetResponseEventArgs : EventArgs
    {
        public HandsetResponseEventArgs(Handset handset, HandsetResponse response)
        {
            Handset = handset;
            Response = response;
        }

        public Handset Handset { get; private set; }
        public HandsetResponse Response { get; private set; }
    }

    public delegate void HandsetResponseEventHandler(object sender, HandsetResponseEventArgs e);

    /// <summary>
    /// Every answer a handset can give, grouped by kind; each is a single instance, so answers
    /// compare by reference.
    /// </summary>
    public static class HandsetResponseTypes
    {
        public sealed class HandsetResponse
        {
            private readonly string name;

            internal HandsetResponse(string group, string name)
            {
                this.name = group + "." + name;
            }

            public override string ToString()
            {
                return name;
            }
        }

        public static class Letters
        {
            public static readonly HandsetResponse A = new HandsetResponse("Letters", "A");
            public static readonly HandsetResponse B = new HandsetResponse("Letters", "B");
            public static readonly HandsetResponse C = new HandsetResponse("Letters", "C");
            public static readonly HandsetResponse D = new HandsetResponse("Letters", "D");
            public static readonly HandsetResponse E = new HandsetResponse("Letters", "E");
            public static readonly HandsetResponse F = new HandsetResponse("Letters", "F");
        }

        public static class Numbers
        {
            public static readonly HandsetResponse One = new HandsetResponse("Numbers", "One");
            public static readonly HandsetResponse Two = new HandsetResponse("Numbers", "Two");
            public static readonly HandsetResponse Three = new HandsetResponse("Numbers", "Three");
            public static readonly HandsetResponse Four = new HandsetResponse("Numbers", "Four");
            public static readonly HandsetResponse Five = new HandsetResponse("Numbers", "Five");
            public static readonly HandsetResponse Six = new HandsetResponse("Numbers", "Six");
        }

        public static class FilledShapes
        {
            public static readonly HandsetResponse Circle = new HandsetResponse("FilledShapes", "Circle");
            public static readonly HandsetResponse Square = new HandsetResponse("FilledShapes", "Square");
            public static readonly HandsetResponse Triangle = new HandsetResponse("FilledShapes", "Triangle");
            public static readonly HandsetResponse Star = new HandsetResponse("FilledShapes", "Star");
            public static readonly HandsetResponse Hexagon = new HandsetResponse("FilledShapes", "Hexagon");
            public static readonly HandsetResponse Diamond = new HandsetResponse("FilledShapes", "Diamond");
        }

        public static class TrueFalse
        {
            public static readonly HandsetResponse True = new HandsetResponse("TrueFalse", "True");
            public static readonly HandsetResponse False = new HandsetResponse("TrueFalse", "False");
        }

        public static class Misc
        {
            public static readonly HandsetResponse NoResponse = new HandsetResponse("Misc", "NoResponse");
        }
    }

    public enum SessionType
    {
        Undefined,
        Letters,
        Numbers,
        TrueFalse,
    }

    public class VotingSession
    {
        public VotingSession(SessionType sessionType)
        {
            SessionType = sessionType;
        }

        public SessionType SessionType { get; private set; }
    }
}
