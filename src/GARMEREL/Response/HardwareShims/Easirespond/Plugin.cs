/*
 * A MEF-exported hardware provider that connects the host's voting sessions to a serial receiver
 * and its handsets. Initialise picks a port by trying ComPort.txt beside the assembly, then the
 * saved configuration, then automatic detection. It saves the chosen port, builds an
 * EasirespondDevice over a SerialPortWrapper, and subscribes to the device's events. StartAcquire,
 * EndAcquire, StartVote and EndVote send SetModeMessage to switch the receiver between Login,
 * Normal and Idle. StartVote also stores the session so that button presses can be translated into
 * letter, number or true/false answers. Until Initialise has found a device, every device
 * operation returns without doing anything.
 */
namespace GARMEREL.Response.HardwareShims.Easirespond
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using GARMEREL.Response.Hardware;
    using GARMEREL.Response.Hardware.Configuration;
    using GARMEREL.Response.Hardware.Logging;
    using GARMEREL.Response.HardwareShims.Easirespond.Device;
    using HandsetResponse = Hardware.HandsetResponseTypes.HandsetResponse;
    using HardwareButton = HardwareShims.Easirespond.Device.Events.HardwareButton;

    /// <summary>
    /// The GUID here matches the identifier field, and configuration is saved and loaded through
    /// Identifier, so the two must stay equal. The Shared policy means one Plugin per container, so
    /// handsetList and currentSession are shared by every importer.
    /// </summary>
    [ExportHardwareProvider("44A913D8-60D0-4E29-8EE4-0F6A70F0A1E4", "GARMEREL", "Easirespond")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class Plugin : IHardwareProvider, IHardwareController
    {
        /// <summary>
        /// Value in milliseconds passed to Thread.Sleep in ExecuteCommand; the calling thread is
        /// blocked for the whole period.
        /// </summary>
        private const int PowerOffWaitPeriod = 15000; // 15 seconds (just over power off timer time)
        private readonly Guid identifier = new Guid("{44A913D8-60D0-4E29-8EE4-0F6A70F0A1E4}");
        /// <summary>
        /// UIDs of handsets currently known to have joined. DeviceHandsetJoined keeps the entries
        /// unique, and DeviceHandsetLeft removes an entry only if it is present.
        /// </summary>
        private readonly List<uint> handsetList = new List<uint>();

        /// <summary>
        /// Maps a logical answer to the shape of the physical button that produces it. It is the
        /// inverse of MapLettersResponse (A to Circle here, BlueCircle to A there), so the two must
        /// be changed together.
        /// </summary>
        private readonly Dictionary<HandsetResponse, HandsetResponse> letterMappings = new Dictionary<HandsetResponse, HandsetResponse>
        {
            { Hardware.HandsetResponseTypes.Letters.A, Hardware.HandsetResponseTypes.FilledShapes.Circle },
            { Hardware.HandsetResponseTypes.Letters.B, Hardware.HandsetResponseTypes.FilledShapes.Square },
            { Hardware.HandsetResponseTypes.Letters.C, Hardware.HandsetResponseTypes.FilledShapes.Triangle },
            { Hardware.HandsetResponseTypes.Letters.D, Hardware.HandsetResponseTypes.FilledShapes.Star },
            { Hardware.HandsetResponseTypes.Letters.E, Hardware.HandsetResponseTypes.FilledShapes.Hexagon },
            { Hardware.HandsetResponseTypes.Letters.F, Hardware.HandsetResponseTypes.FilledShapes.Diamond },
        };

        /// <summary>
        /// Same shape order as letterMappings; it mirrors MapNumbersResponse, for example Three to
        /// Triangle here and PurpleTriangle to Three there.
        /// </summary>
        private readonly Dictionary<HandsetResponse, HandsetResponse> numberMappings = new Dictionary<HandsetResponse, HandsetResponse>
        {
            { Hardware.HandsetResponseTypes.Numbers.One, Hardware.HandsetResponseTypes.FilledShapes.Circle },
            { Hardware.HandsetResponseTypes.Numbers.Two, Hardware.HandsetResponseTypes.FilledShapes.Square },
            { Hardware.HandsetResponseTypes.Numbers.Three, Hardware.HandsetResponseTypes.FilledShapes.Triangle },
            { Hardware.HandsetResponseTypes.Numbers.Four, Hardware.HandsetResponseTypes.FilledShapes.Star },
            { Hardware.HandsetResponseTypes.Numbers.Five, Hardware.HandsetResponseTypes.FilledShapes.Hexagon },
            { Hardware.HandsetResponseTypes.Numbers.Six, Hardware.HandsetResponseTypes.FilledShapes.Diamond },
        };

        /// <summary>
        /// Only two entries, matching MapTrueFalseResponse, which accepts just BlueCircle (True)
        /// and OrangeSquare (False).
        /// </summary>
        private readonly Dictionary<HandsetResponse, HandsetResponse> trueFalseMappings = new Dictionary<HandsetResponse, HandsetResponse>
        {
            { Hardware.HandsetResponseTypes.TrueFalse.True, Hardware.HandsetResponseTypes.FilledShapes.Circle },
            { Hardware.HandsetResponseTypes.TrueFalse.False, Hardware.HandsetResponseTypes.FilledShapes.Square },
        };

        /// <summary>
        /// Stays null when Initialise finds no device; the public methods check for null and return
        /// early.
        /// </summary>
        private IEasirespondDevice device;
        /// <summary>
        /// Set by StartVote and cleared by EndVote; while it is null, key presses are logged but
        /// not forwarded.
        /// </summary>
        private VotingSession currentSession;

        public event HandsetEventHandler HandsetJoined;
        public event HandsetEventHandler HandsetLeft;
        public event HandsetResponseEventHandler ButtonPressed;

        [ImportLoggingService]
        public ILoggingService LoggingService { get; set; }

        [ImportConfigurationService]
        public IConfigurationService ConfigurationService { get; set; }

        public IEnumerable<Handset> Handsets
        {
            get
            {
                // The query is lazy, so it reads handsetList at enumeration time and builds new
                // Handset objects each time, without battery levels.
                return handsetList.Select(uid => new Handset(uid.ToString()));
            }
        }

        public Guid Identifier
        {
            get
            {
                return identifier;
            }
        }

        /// <summary>
        /// The six shape arguments are the same set used as targets in the three mapping tables.
        /// </summary>
        public Capabilities Capabilities
        {
            get
            {
                return new Capabilities(false, true, 6, Hardware.HandsetResponseTypes.FilledShapes.Circle, Hardware.HandsetResponseTypes.FilledShapes.Diamond, Hardware.HandsetResponseTypes.FilledShapes.Hexagon, Hardware.HandsetResponseTypes.FilledShapes.Star, Hardware.HandsetResponseTypes.FilledShapes.Triangle, Hardware.HandsetResponseTypes.FilledShapes.Square);
            }
        }

        /// <summary>
        /// Always true, and Configure is empty; port settings are found in Initialise instead.
        /// </summary>
        public bool IsConfigured
        {
            get
            {
                return true;
            }
        }

        public string Manufacturer
        {
            get
            {
                return "GARMEREL";
            }
        }

        public string Name
        {
            get
            {
                return "Easirespond";
            }
        }

        public void Configure()
        {
        }

        /// <summary>
        /// Puts the receiver into Idle but, unlike EndVote, leaves currentSession unchanged.
        /// </summary>
        public void EndAcquire()
        {
            if (device == null)
            {
                return;
            }

            device.SendMessage(new Device.Messages.SetModeMessage(Device.Messages.ReceiverMode.Idle));
        }

        /// <summary>
        /// The session argument is not used. currentSession is cleared before Idle is sent, so key
        /// presses that arrive afterwards are dropped.
        /// </summary>
        public void EndVote(VotingSession session)
        {
            if (device == null)
            {
                return;
            }

            currentSession = null;
            device.SendMessage(new Device.Messages.SetModeMessage(Device.Messages.ReceiverMode.Idle));
        }

        /// <summary>
        /// Converts a logical answer into the button shape to show. For example, Numbers with Three
        /// gives Triangle, while an answer missing from the chosen table (Letters.A in a Numbers
        /// session) gives NoResponse.
        /// </summary>
        public HandsetResponse GetPhysicalButton(HandsetResponse requiredResponse, SessionType sessionType)
        {
            switch (sessionType)
            {
                case SessionType.Undefined:
                    return Hardware.HandsetResponseTypes.Misc.NoResponse;

                case SessionType.Letters:
                    return GetPhysicalButtonMapping(requiredResponse, letterMappings);

                case SessionType.Numbers:
                    return GetPhysicalButtonMapping(requiredResponse, numberMappings);

                case SessionType.TrueFalse:
                    return GetPhysicalButtonMapping(requiredResponse, trueFalseMappings);

                default:
                    return Hardware.HandsetResponseTypes.Misc.NoResponse;
            }
        }

        /// <summary>
        /// The order matters: find a port, save it, build the device, run device.Initialise, and
        /// only then attach handlers. If no port is found, device stays null and every later call
        /// is a no-op.
        /// </summary>
        public void Initialise()
        {
            var portConfiguration = GetPortConfiguration();
            if (portConfiguration == PortConfiguration.Unknown)
            {
                LoggingService.Log(new LogMessage("Unable to find device", Category.Device, Priority.High));
                return;
            }

            // Saving the working port means the next start can succeed at the second lookup step
            // even without ComPort.txt.
            SavePortNameToConfig(portConfiguration);

            LoggingService.Log(new LogMessage("Com port: " + portConfiguration, Category.Device, Priority.High));
            // The baud rate and port name come from the chosen configuration, while parity, data
            // bits and stop bits are fixed to None and the DeviceSettings values.
            device = new EasirespondDevice(new SerialPortWrapper(portConfiguration.PortName, portConfiguration.BaudRate, System.IO.Ports.Parity.None, DeviceSettings.DataBits, DeviceSettings.StopBits), Device.MessageHandlers.MessageHandlersFactory.GetHandlers(), HandsetSequenceNumberTracker.Instance);
            device.Initialise();

            // Handlers are attached after device.Initialise, so any events the device raises
            // during its own initialisation are not forwarded.
            AddEventHandlers();
        }

        /// <summary>
        /// Handlers are removed before device.Shutdown, so nothing raised during shutdown reaches
        /// subscribers.
        /// </summary>
        public void Shutdown()
        {
            if (device == null)
            {
                return;
            }

            RemoveEventHandlers();
            device.Shutdown();
        }

        public void StartAcquire()
        {
            if (device == null)
            {
                return;
            }

            device.SendMessage(new Device.Messages.SetModeMessage(Device.Messages.ReceiverMode.Login));
        }

        /// <summary>
        /// The session is stored before Normal mode is sent, so a key press arriving right after
        /// the mode change already sees it.
        /// </summary>
        public void StartVote(VotingSession session)
        {
            if (device == null)
            {
                return;
            }

            currentSession = session;
            device.SendMessage(new Device.Messages.SetModeMessage(Device.Messages.ReceiverMode.Normal));
        }

        /// <summary>
        /// Accepts exactly the three session types that have a mapping table and a Map*Response
        /// method.
        /// </summary>
        public bool SupportsSessionType(SessionType sessionType)
        {
            switch (sessionType)
            {
                case SessionType.Undefined:
                    return false;

                case SessionType.Letters:
                    return true;

                case SessionType.Numbers:
                    return true;

                case SessionType.TrueFalse:
                    return true;

                default:
                    return false;
            }
        }

        private void OnHandsetJoined(Handset handset)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value
            // even if a subscriber detaches in between.
            var handler = HandsetJoined;
            if (handler != null)
            {
                handler(this, new HandsetEventArgs(handset));
            }
        }

        private void OnHandsetLeft(Handset handset)
        {
            var handler = HandsetLeft;
            if (handler != null)
            {
                handler(this, new HandsetEventArgs(handset));
            }
        }

        private void OnButtonPressed(Handset handset, HandsetResponse response)
        {
            var handler = ButtonPressed;
            if (handler != null)
            {
                handler(this, new HandsetResponseEventArgs(handset, response));
            }
        }

        /// <summary>
        /// Table lookup with fallback; for example, trueFalseMappings with True gives Circle, and
        /// with any other response gives NoResponse.
        /// </summary>
        private HandsetResponse GetPhysicalButtonMapping(HandsetResponse requiredResponse, Dictionary<HandsetResponse, HandsetResponse> mappings)
        {
            HandsetResponse response;
            if (mappings.TryGetValue(requiredResponse, out response))
            {
                return response;
            }

            return Hardware.HandsetResponseTypes.Misc.NoResponse;
        }

        /// <summary>
        /// Chooses the translation by the current session type; for example, BlueCircle in a
        /// Numbers session gives One, and in a TrueFalse session gives True.
        /// </summary>
        private HandsetResponse MapResponse(HardwareButton hardwareButton)
        {
            if (currentSession == null)
            {
                return Hardware.HandsetResponseTypes.Misc.NoResponse;
            }

            switch (currentSession.SessionType)
            {
                case SessionType.Undefined:
                    return Hardware.HandsetResponseTypes.Misc.NoResponse;

                case SessionType.Letters:
                    return MapLettersResponse(hardwareButton);

                case SessionType.Numbers:
                    return MapNumbersResponse(hardwareButton);

                case SessionType.TrueFalse:
                    return MapTrueFalseResponse(hardwareButton);

                default:
                    return Hardware.HandsetResponseTypes.Misc.NoResponse;
            }
        }

        private HandsetResponse MapLettersResponse(HardwareButton hardwareButton)
        {
            switch (hardwareButton)
            {
                case HardwareButton.GreenDiamond:
                    return Hardware.HandsetResponseTypes.Letters.F;

                case HardwareButton.YellowHexagon:
                    return Hardware.HandsetResponseTypes.Letters.E;

                case HardwareButton.RedStar:
                    return Hardware.HandsetResponseTypes.Letters.D;

                case HardwareButton.PurpleTriangle:
                    return Hardware.HandsetResponseTypes.Letters.C;

                case HardwareButton.OrangeSquare:
                    return Hardware.HandsetResponseTypes.Letters.B;

                case HardwareButton.BlueCircle:
                    return Hardware.HandsetResponseTypes.Letters.A;

                default:
                    return Hardware.HandsetResponseTypes.Misc.NoResponse;
            }
        }

        private HandsetResponse MapNumbersResponse(HardwareButton hardwareButton)
        {
            switch (hardwareButton)
            {
                case HardwareButton.GreenDiamond:
                    return Hardware.HandsetResponseTypes.Numbers.Six;

                case HardwareButton.YellowHexagon:
                    return Hardware.HandsetResponseTypes.Numbers.Five;

                case HardwareButton.RedStar:
                    return Hardware.HandsetResponseTypes.Numbers.Four;

                case HardwareButton.PurpleTriangle:
                    return Hardware.HandsetResponseTypes.Numbers.Three;

                case HardwareButton.OrangeSquare:
                    return Hardware.HandsetResponseTypes.Numbers.Two;

                case HardwareButton.BlueCircle:
                    return Hardware.HandsetResponseTypes.Numbers.One;

                default:
                    return Hardware.HandsetResponseTypes.Misc.NoResponse;
            }
        }

        /// <summary>
        /// Only BlueCircle and OrangeSquare count. The listed buttons break out, and any unlisted
        /// value also falls through, so both reach NoResponse; for example, PurpleTriangle gives
        /// NoResponse.
        /// </summary>
        private HandsetResponse MapTrueFalseResponse(HardwareButton hardwareButton)
        {
            switch (hardwareButton)
            {
                case HardwareButton.GreenDiamond:
                case HardwareButton.YellowHexagon:
                // CentreLogo is handled only here; in MapLettersResponse and MapNumbersResponse it
                // reaches the default case and also gives NoResponse.
                case HardwareButton.CentreLogo:
                case HardwareButton.RedStar:
                case HardwareButton.PurpleTriangle:
                    break;

                case HardwareButton.BlueCircle:
                    return Hardware.HandsetResponseTypes.TrueFalse.True;

                case HardwareButton.OrangeSquare:
                    return Hardware.HandsetResponseTypes.TrueFalse.False;
            }

            return Hardware.HandsetResponseTypes.Misc.NoResponse;
        }

        /// <summary>
        /// Each call adds a further subscription, and RemoveEventHandlers undoes one set of them.
        /// </summary>
        private void AddEventHandlers()
        {
            if (device == null)
            {
                return;
            }

            device.HandsetJoined += DeviceHandsetJoined;
            device.HandsetLeft += DeviceHandsetLeft;
            device.KeyPressed += DeviceKeyPressed;
        }

        private void RemoveEventHandlers()
        {
            if (device == null)
            {
                return;
            }

            device.HandsetJoined -= DeviceHandsetJoined;
            device.HandsetLeft -= DeviceHandsetLeft;
            device.KeyPressed -= DeviceKeyPressed;
        }

        /// <summary>
        /// Every key press is logged, even outside a vote. During a vote the event is raised even
        /// when MapResponse returns NoResponse for an unmapped button.
        /// </summary>
        private void DeviceKeyPressed(object sender, Device.Events.KeyPressedEventArgs e)
        {
            LoggingService.Log(new LogMessage("Received keypress", Category.Device, Priority.High));
            if (currentSession == null)
            {
                return;
            }

            OnButtonPressed(new Handset(e.Uid.ToString(), e.BatteryPercentage), MapResponse(e.HardwareButton));
        }

        /// <summary>
        /// A UID never seen joining is ignored, so HandsetLeft fires only for handsets that earlier
        /// raised HandsetJoined. The Handset is built without a battery level.
        /// </summary>
        private void DeviceHandsetLeft(object sender, Device.Events.HandsetEventArgs e)
        {
            if (!handsetList.Contains(e.Uid))
            {
                return;
            }

            handsetList.Remove(e.Uid);

            OnHandsetLeft(new Handset(e.Uid.ToString()));
        }

        /// <summary>
        /// A repeat join for a known UID is ignored, so a battery level carried by a later join
        /// event is not passed on.
        /// </summary>
        private void DeviceHandsetJoined(object sender, Device.Events.HandsetEventArgs e)
        {
            if (handsetList.Contains(e.Uid))
            {
                return;
            }

            handsetList.Add(e.Uid);

            OnHandsetJoined(new Handset(e.Uid.ToString(), e.BatteryPercentage));
        }

        /// <summary>
        /// Returns Unknown when no configuration service was imported; otherwise it parses whatever
        /// string the service returns for this provider.
        /// </summary>
        private PortConfiguration LoadPortConfigurationFromConfig()
        {
            if (ConfigurationService == null)
            {
                return PortConfiguration.Unknown;
            }

            // The configuration service will retrieve our configuration based on the Guid we return
            // from the Identifier property.
            var configString = ConfigurationService.LoadConfiguration(this);
            return PortConfiguration.FromConfigString(configString);
        }

        /// <summary>
        /// Stores the ToConfigString form, which LoadPortConfigurationFromConfig reads back through
        /// FromConfigString.
        /// </summary>
        private void SavePortNameToConfig(PortConfiguration portConfiguration)
        {
            if (ConfigurationService == null)
            {
                return;
            }

            // The configuration service will save our configuration based on the Guid we return from the Identifier property.
            ConfigurationService.SaveConfiguration(this, portConfiguration.ToConfigString());
        }

        /// <summary>
        /// Reads ComPort.txt from the assembly's folder and parses the first line that is not blank
        /// and does not start with '#'. For lines "#note", "" and X, it parses X. A line with
        /// spaces before '#' is not skipped. Any exception gives Unknown.
        /// </summary>
        private PortConfiguration GetPortConfigurationFromComPortTxt()
        {
            try
            {
                var directory = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
                // When the assembly location yields no directory, no file is looked for.
                if (string.IsNullOrEmpty(directory))
                {
                    return PortConfiguration.Unknown;
                }

                var textFileFilename = System.IO.Path.Combine(directory, "ComPort.txt");
                // FirstOrDefault returns null when every line is blank or commented, and that case
                // is mapped to Unknown.
                var configString = System.IO.File.ReadAllLines(textFileFilename)
                                        .Where(s => !s.StartsWith("#")
                                            && !string.IsNullOrWhiteSpace(s))
                                            .FirstOrDefault();

                return configString == null ? PortConfiguration.Unknown : PortConfiguration.FromConfigString(configString);
            }
            catch
            {
                return PortConfiguration.Unknown;
            }
        }

        /// <summary>
        /// Tries three sources in order, each checked with DeviceDetector.DevicePresent, and
        /// returns the first that passes; Unknown means all three failed. Each candidate and its
        /// result is logged.
        /// </summary>
        private PortConfiguration GetPortConfiguration()
        {
            var config = GetPortConfigurationFromComPortTxt();
            LoggingService.Log(new LogMessage(string.Format("COM Port from ComPort.txt: {0}", config), Category.Device, Priority.High));
            if (DeviceDetector.DevicePresent(config))
            {
                LoggingService.Log(new LogMessage("Device found.", Category.Device, Priority.High));
                return config;
            }

            LoggingService.Log(new LogMessage("Device not found.", Category.Device, Priority.High));
            // This is Unknown when there is no configuration service, and DevicePresent refuses it.
            config = LoadPortConfigurationFromConfig();
            LoggingService.Log(new LogMessage(string.Format("COM Port from config: {0}", config), Category.Device, Priority.High));
            if (DeviceDetector.DevicePresent(config))
            {
                LoggingService.Log(new LogMessage("Device found.", Category.Device, Priority.High));
                return config;
            }

            LoggingService.Log(new LogMessage("Device not found.", Category.Device, Priority.High));
            // Automatic detection is tried only after both stored sources fail.
            config = DeviceDetector.DetectDevice();
            LoggingService.Log(new LogMessage(string.Format("COM Port from device detection: {0}", config), Category.Device, Priority.High));
            if (DeviceDetector.DevicePresent(config))
            {
                LoggingService.Log(new LogMessage("Device found.", Category.Device, Priority.High));
                return config;
            }

            LoggingService.Log(new LogMessage("Device not found.", Category.Device, Priority.High));

            return PortConfiguration.Unknown;
        }

        /// <summary>
        /// Only the exact, case-sensitive string "HANDSET_POWER_OFF" is accepted; parameter is not
        /// examined.
        /// </summary>
        public bool CommandSupported(string command, object parameter)
        {
            return command == "HANDSET_POWER_OFF";
        }

        /// <summary>
        /// Sends Poweroff, waits PowerOffWaitPeriod, then sends Default. The call blocks for the
        /// whole wait, so running it on a UI thread freezes that thread. The command and parameter
        /// arguments are not read.
        /// </summary>
        public void ExecuteCommand(string command, object parameter)
        {
            if (device == null)
            {
                return;
            }

            // Send the power off command. This will cause handsets to immediately go into standby
            device.SendMessage(new Device.Messages.BroadcastCommandMessage(Device.Messages.BroadcastCommand.Poweroff));

            // We need to wait 15 seconds for default handsets to power down
            System.Threading.Thread.Sleep(PowerOffWaitPeriod);

            // now disable power off
            device.SendMessage(new Device.Messages.BroadcastCommandMessage(Device.Messages.BroadcastCommand.Default));
        }
    }
}
