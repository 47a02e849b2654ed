/*
 * Holds the application's settings as a WPF dependency object: most values are dependency
 * properties that UI bindings can follow, and a few are plain auto-properties. LoadSettings fills
 * the properties from settings.xml under SettingsFolder, GetNodeValue reads one attribute from
 * that same file, and FetchLocation fills the address and location fields from an XML message.
 * Changing City or Country runs a property callback that raises CityChanged or CountryChanged, and
 * the handlers wired in the constructor then rebuild Location from both values. SaveLines,
 * SaveLinesToFile and SaveText write text to disk, pass the path to CommonUtils.Print and swallow
 * any exception, while SaveAsync starts Save in the background.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;

namespace pelvatec.App_Code
{
    public sealed partial class AppSettings : DependencyObject
    {
        /// <summary>
        /// MCrypt instance created once in the constructor and held for the lifetime of this
        /// settings object.
        /// </summary>
        private MCrypt _keyIVManager;
        /// <summary>
        /// Bound to Save once in the constructor, so SaveAsync can call BeginInvoke on the same
        /// delegate each time.
        /// </summary>
        private readonly SaveAsyncDelegate _saveAsyncDelegate;

        /// <summary>
        /// Fills the option lists, creates the helper, stamps LastUpdated, binds the save delegate
        /// and subscribes the City and Country handlers, in that order, and runs InitializeBindings
        /// last, once every field and handler above is in place.
        /// </summary>
        public AppSettings()
        {
            // The metadata default for these list properties is null, so each instance gets its
            // own arrays here rather than sharing one default object.
            EncryptionStates = new[]
                {
                    "Fast Internet Mode (Encryption disabled)",
                    "Best of both Worlds Mode (128 bit encryption)",
                    "High Security Mode (256 bit encryption)"
                };

            ChartUnits = new[]
                {
                    "kbps",
                    "mbps"
                };

            // Keys are durations in seconds and values are their display labels; for example, 1800
            // seconds is shown as "30 mins". The ChartDuration default of 60 matches the first
            // key.
            ChartDurations = new Dictionary<int, string>()
                {
                    {
                        60, "1 min"
                    },
                    {
                        600, "10 mins"
                    },
                    {
                        1800, "30 mins"
                    },
                    {
                        3600, "1 hour"
                    },
                    {
                        18000, "5 hours"
                    }
                };
            
            _keyIVManager = new MCrypt();
            // Starts as the construction time and moves forward only when FetchLocation reads a
            // complete message.
            LastUpdated = DateTime.Now;
            _saveAsyncDelegate = Save;
            // With these handlers attached, every later City or Country change raised by the
            // property callbacks rebuilds Location.
            CityChanged += OnCityChanged;
            CountryChanged += OnCountryChanged;
            InitializeBindings();
        }

        /// <summary>
        /// Plain auto-properties like this one do not go through GetValue/SetValue, so they have no
        /// metadata default and no property-changed callback.
        /// </summary>
        public bool IsReady { get; set; }

        /// <summary>
        /// Joined to "settings.xml" by plain concatenation in LoadSettings and GetNodeValue, so the
        /// value needs a trailing directory separator.
        /// </summary>
        public string SettingsFolder { get; set; }

        public string ServerAddress { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// Set to the current time by the constructor and by FetchLocation after it has read every
        /// element of a message.
        /// </summary>
        public DateTime LastUpdated { get; set; }

        public string ServerRegion { get; set; }

        public string ServerCountry { get; set; }

        public string ProtocolName { get; set; }

        public string IpAddress { get; set; }

        /// <summary>
        /// FetchLocation assigns this only when the message holds a non-empty latitude element, so
        /// an empty element keeps the previous coordinate.
        /// </summary>
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// ExportFilePath is the target of SaveLines and SaveText.
        /// </summary>
        public string ExportFilePath { get; set; }

        public DateTime LastConnected { get; set; }

        public DateTime LastDisconnected { get; set; }

        public bool Redial
        {
            // Each wrapper like this only forwards to GetValue/SetValue on its registered
            // dependency property. The cast must match the type given to Register, otherwise
            // reading the property throws InvalidCastException.
            get { return (bool)GetValue(RedialProperty); }
            set { SetValue(RedialProperty, value); }
        }

        public bool Dns
        {
            get { return (bool)GetValue(DnsProperty); }
            set { SetValue(DnsProperty, value); }
        }

        public string RevertDns
        {
            get { return (string)GetValue(RevertDnsProperty); }
            set { SetValue(RevertDnsProperty, value); }
        }

        public string NameResolution
        {
            get { return (string)GetValue(NameResolutionProperty); }
            set { SetValue(NameResolutionProperty, value); }
        }

        public string DefaultGateway
        {
            get { return (string)GetValue(DefaultGatewayProperty); }
            set { SetValue(DefaultGatewayProperty, value); }
        }

        public bool AutoConnect
        {
            get { return (bool)GetValue(AutoConnectProperty); }
            set { SetValue(AutoConnectProperty, value); }
        }

        public bool LaunchOnStartup
        {
            get { return (bool)GetValue(LaunchOnStartupProperty); }
            set { SetValue(LaunchOnStartupProperty, value); }
        }

        public string ChartUnit
        {
            get { return (string)GetValue(ChartUnitProperty); }
            set { SetValue(ChartUnitProperty, value); }
        }

        public string EncryptionState
        {
            get { return (string)GetValue(EncryptionStateProperty); }
            set { SetValue(EncryptionStateProperty, value); }
        }

        public string[] ChartUnits
        {
            get { return (string[])GetValue(ChartUnitsProperty); }
            set { SetValue(ChartUnitsProperty, value); }
        }

        public bool MalwareState
        {
            get { return (bool)GetValue(MalwareStateProperty); }
            set { SetValue(MalwareStateProperty, value); }
        }

        public bool SmartDNSState
        {
            get { return (bool)GetValue(SmartDNSStateProperty); }
            set { SetValue(SmartDNSStateProperty, value); }
        }

        public bool MalwareActive
        {
            get { return (bool)GetValue(MalwareActiveProperty); }
            set { SetValue(MalwareActiveProperty, value); }
        }

        public bool SmartDNSActive
        {
            get { return (bool)GetValue(SmartDNSActiveProperty); }
            set { SetValue(SmartDNSActiveProperty, value); }
        }

        public string MalwareKey
        {
            get { return (string)GetValue(MalwareKeyProperty); }
            set { SetValue(MalwareKeyProperty, value); }
        }

        public string SmartDNSVersion
        {
            get { return (string)GetValue(SmartDNSVersionProperty); }
            set { SetValue(SmartDNSVersionProperty, value); }
        }

        public string SmartDNSChannelVersion
        {
            get { return (string)GetValue(SmartDNSChannelVersionProperty); }
            set { SetValue(SmartDNSChannelVersionProperty, value); }
        }

        public string SmartDNSValue
        {
            get { return (string)GetValue(SmartDNSValueProperty); }
            set { SetValue(SmartDNSValueProperty, value); }
        }

        public string SmartDNSLogFileRotation
        {
            get { return (string)GetValue(SmartDNSLogFileRotationProperty); }
            set { SetValue(SmartDNSLogFileRotationProperty, value); }
        }

        public string SmartDNSKey
        {
            get { return (string)GetValue(SmartDNSKeyProperty); }
            set { SetValue(SmartDNSKeyProperty, value); }
        }

        public string MalwareUserName
        {
            get { return (string)GetValue(MalwareUserNameProperty); }
            set { SetValue(MalwareUserNameProperty, value); }
        }

        public bool NatFirewallState
        {
            get { return (bool)GetValue(NatFirewallStateProperty); }
            set { SetValue(NatFirewallStateProperty, value); }
        }

        public string NatFirewallValue
        {
            get { return (string)GetValue(NatFirewallValueProperty); }
            set { SetValue(NatFirewallValueProperty, value); }
        }

        public string OpenVPNVersion
        {
            get { return (string)GetValue(OpenVPNVersionProperty); }
            set { SetValue(OpenVPNVersionProperty, value); }
        }

        public bool WindowsFirewall
        {
            get { return (bool)GetValue(WindowsFirewallProperty); }
            set { SetValue(WindowsFirewallProperty, value); }
        }

        public bool InternetCheck
        {
            get { return (bool)GetValue(InternetCheckProperty); }
            set { SetValue(InternetCheckProperty, value); }
        }

        public bool RedialInternetCheck
        {
            get { return (bool)GetValue(RedialInternetCheckProperty); }
            set { SetValue(RedialInternetCheckProperty, value); }
        }

        public bool StopInternetCheck
        {
            get { return (bool)GetValue(StopInternetCheckProperty); }
            set { SetValue(StopInternetCheckProperty, value); }
        }

        public string[] EncryptionStates
        {
            get { return (string[])GetValue(EncryptionStatesProperty); }
            set { SetValue(EncryptionStatesProperty, value); }
        }

        public bool IsChartAutoscaled
        {
            get { return (bool)GetValue(IsChartAutoscaledProperty); }
            set { SetValue(IsChartAutoscaledProperty, value); }
        }

        public int Bound
        {
            get { return (int)GetValue(BoundProperty); }
            set { SetValue(BoundProperty, value); }
        }

        public int ChartDuration
        {
            get { return (int)GetValue(ChartDurationProperty); }
            set { SetValue(ChartDurationProperty, value); }
        }

        /// <summary>
        /// The getter returns the stored dictionary itself, so adding or removing entries through
        /// it does not count as a property change; only assigning a new dictionary does.
        /// </summary>
        public Dictionary<int, string> ChartDurations
        {
            get { return (Dictionary<int, string>)GetValue(ChartDurationsProperty); }
            set { SetValue(ChartDurationsProperty, value); }
        }

        public string Username
        {
            get { return (string)GetValue(UsernameProperty); }
            set { SetValue(UsernameProperty, value); }
        }

        /// <summary>
        /// LoadSettings fills this from the password attribute of the Credentials element, taking
        /// the text exactly as stored in settings.xml.
        /// </summary>
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// LoadSettings fills this from the rememberMe attribute of the Credentials element.
        /// </summary>
        public bool ShouldSaveCredentials
        {
            get { return (bool)GetValue(ShouldSaveCredentialsProperty); }
            set { SetValue(ShouldSaveCredentialsProperty, value); }
        }

        /// <summary>
        /// Assigning a value different from the current one runs OnCityPropertyChanged, which
        /// raises CityChanged and so recomputes Location.
        /// </summary>
        public string City
        {
            get { return (string)GetValue(CityProperty); }
            set { SetValue(CityProperty, value); }
        }

        public string Country
        {
            get { return (string)GetValue(CountryProperty); }
            set { SetValue(CountryProperty, value); }
        }

        /// <summary>
        /// This is a derived value: OnCityChanged and OnCountryChanged rewrite it as "City,
        /// Country", so a direct assignment lasts only until the next City or Country change.
        /// </summary>
        public string Location
        {
            get { return (string)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        public int SuccessServerId
        {
            get { return (int)GetValue(SuccessServerIdProperty); }
            set { SetValue(SuccessServerIdProperty, value); }
        }

        public ProtocolEnum SuccessServerProtocol
        {
            get { return (ProtocolEnum)GetValue(SuccessServerProtocolProperty); }
            set { SetValue(SuccessServerProtocolProperty, value); }
        }

        public string DedicatedServer
        {
            get { return (string)GetValue(DedicatedServerProperty); }
            set { SetValue(DedicatedServerProperty, value); }
        }

        public string DedicatedSharedKey
        {
            get { return (string)GetValue(DedicatedSharedKeyProperty); }
            set { SetValue(DedicatedSharedKeyProperty, value); }
        }

        /// <summary>
        /// The registrations below give each setting its type and default value. Bool settings
        /// start false, string and array settings start null, and int settings start at 0, except
        /// ChartDuration.
        /// </summary>
        public static readonly DependencyProperty RedialProperty =
            DependencyProperty.Register("Redial", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty DnsProperty =
            DependencyProperty.Register("Dns", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty RevertDnsProperty =
            DependencyProperty.Register("RevertDns", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty NameResolutionProperty =
            DependencyProperty.Register("NameResolution", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty DefaultGatewayProperty =
            DependencyProperty.Register("DefaultGateway", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty AutoConnectProperty =
            DependencyProperty.Register("AutoConnect", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty LaunchOnStartupProperty =
            DependencyProperty.Register("LaunchOnStartup", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty ChartUnitProperty =
            DependencyProperty.Register("ChartUnit", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty EncryptionStateProperty =
            DependencyProperty.Register("EncryptionState", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty ChartUnitsProperty =
            DependencyProperty.Register("ChartUnits", typeof (string[]), typeof (AppSettings),
                                        new PropertyMetadata(default(string[])));

        public static readonly DependencyProperty MalwareStateProperty =
            DependencyProperty.Register("MalwareState", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty SmartDNSStateProperty =
            DependencyProperty.Register("SmartDNSState", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty MalwareActiveProperty =
            DependencyProperty.Register("MalwareActive", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty SmartDNSActiveProperty =
            DependencyProperty.Register("SmartDNSActive", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty MalwareKeyProperty =
            DependencyProperty.Register("MalwareKey", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty SmartDNSVersionProperty =
            DependencyProperty.Register("SmartDNSVersion", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty SmartDNSChannelVersionProperty =
            DependencyProperty.Register("SmartDNSChannelVersion", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty SmartDNSValueProperty =
            DependencyProperty.Register("SmartDNSValue", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty SmartDNSLogFileRotationProperty =
            DependencyProperty.Register("SmartDNSLogFileRotation", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty SmartDNSKeyProperty =
            DependencyProperty.Register("SmartDNSKey", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty MalwareUserNameProperty =
            DependencyProperty.Register("MalwareUserName", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty NatFirewallStateProperty =
            DependencyProperty.Register("NatFirewallState", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty NatFirewallValueProperty =
            DependencyProperty.Register("NatFirewallValue", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty OpenVPNVersionProperty =
            DependencyProperty.Register("OpenVPNVersion", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty WindowsFirewallProperty =
            DependencyProperty.Register("WindowsFirewall", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty InternetCheckProperty =
            DependencyProperty.Register("InternetCheck", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty RedialInternetCheckProperty =
            DependencyProperty.Register("RedialInternetCheck", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty StopInternetCheckProperty =
            DependencyProperty.Register("StopInternetCheck", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty EncryptionStatesProperty =
            DependencyProperty.Register("EncryptionStates", typeof (string[]), typeof (AppSettings),
                                        new PropertyMetadata(default(string[])));

        public static readonly DependencyProperty IsChartAutoscaledProperty =
            DependencyProperty.Register("IsChartAutoscaled", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        /// <summary>
        /// Starts at 0. LoadSettings fills it from the value attribute of ChartSettings/Bound, and
        /// fills IsChartAutoscaled from the same element.
        /// </summary>
        public static readonly DependencyProperty BoundProperty =
            DependencyProperty.Register("Bound", typeof (int), typeof (AppSettings), new PropertyMetadata(0));

        /// <summary>
        /// Starts at 60, the first key of ChartDurations, so an instance whose settings were never
        /// loaded still matches the "1 min" label.
        /// </summary>
        public static readonly DependencyProperty ChartDurationProperty =
            DependencyProperty.Register("ChartDuration", typeof (int), typeof (AppSettings), new PropertyMetadata(60));

        public static readonly DependencyProperty ChartDurationsProperty =
            DependencyProperty.Register("ChartDurations", typeof (Dictionary<int, string>), typeof (AppSettings),
                                        new PropertyMetadata(default(Dictionary<int, string>)));

        public static readonly DependencyProperty UsernameProperty =
            DependencyProperty.Register("Username", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty ShouldSaveCredentialsProperty =
            DependencyProperty.Register("ShouldSaveCredentials", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));

        /// <summary>
        /// City and Country, unlike the other registrations, attach a property-changed callback.
        /// WPF calls it only when the effective value actually changes, so assigning the same city
        /// twice raises no event.
        /// </summary>
        public static readonly DependencyProperty CityProperty =
            DependencyProperty.Register("City", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string), OnCityPropertyChanged));

        public static readonly DependencyProperty CountryProperty =
            DependencyProperty.Register("Country", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string), OnCountryPropertyChanged));

        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty SuccessServerIdProperty =
            DependencyProperty.Register("SuccessServerId", typeof (int), typeof (AppSettings), new PropertyMetadata(default(int)));

        /// <summary>
        /// Starts at the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty SuccessServerProtocolProperty =
            DependencyProperty.Register("SuccessServerProtocol", typeof (ProtocolEnum), typeof (AppSettings),
                                        new PropertyMetadata(default(ProtocolEnum)));

        public static readonly DependencyProperty DedicatedServerProperty =
            DependencyProperty.Register("DedicatedServer", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        public static readonly DependencyProperty DedicatedSharedKeyProperty =
            DependencyProperty.Register("DedicatedSharedKey", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));

        /// <summary>
        /// FetchLocation fills this from the iso element of the location message.
        /// </summary>
        public string ISOCode
        {
            get { return (string)GetValue(ISOCodeProperty); }
            set { SetValue(ISOCodeProperty, value); }
        }

        public static readonly DependencyProperty ISOCodeProperty =
            DependencyProperty.Register("ISOCode", typeof (string), typeof (AppSettings),
                                        new PropertyMetadata(default(string)));


        /// <summary>
        /// LoadSettings fills this from ChartSettings/PurposeConnect rather than from a top-level
        /// element.
        /// </summary>
        public bool PurposeConnect
        {
            get { return (bool)GetValue(PurposeConnectProperty); }
            set { SetValue(PurposeConnectProperty, value); }
        }

        public static readonly DependencyProperty PurposeConnectProperty =
            DependencyProperty.Register("PurposeConnect", typeof (bool), typeof (AppSettings), new PropertyMetadata(false));


        /// <summary>
        /// Kept as the raw string from the value attribute of MalwareCountValue in settings.xml and
        /// not parsed as a number here.
        /// </summary>
        public string MalwareCountValue
        {
            get { return (string)GetValue(MalwareCountValueProperty); }
            set { SetValue(MalwareCountValueProperty, value); }
        }

        public static readonly DependencyProperty MalwareCountValueProperty =
            DependencyProperty.Register("MalwareCountValue", typeof (string), typeof (AppSettings), new PropertyMetadata(default(string)));
        
        /// <summary>
        /// ChartDurationChanged, EncryptionChanged and ChartUnitChanged use the argument classes
        /// defined below, while CityChanged and CountryChanged are raised with EventArgs.Empty.
        /// </summary>
        public event ChartDurationChangedHandler ChartDurationChanged;
        public event EncryptionChangedHandler EncryptionChanged;
        public event ChartUnitChangedHandler ChartUnitChanged;
        public event CityChangedHandler CityChanged;
        public event CountryChangedHandler CountryChanged;

        /// <summary>
        /// Static callback shared by every instance. It casts the changed object back to
        /// AppSettings and raises that instance's CityChanged event, and does nothing for any other
        /// DependencyObject.
        /// </summary>
        private static void OnCityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as AppSettings;
            if (sender == null)
            {
                return;
            }
            // Copying the event into a local before the null check means a subscriber removed on
            // another thread, between the check and the call, cannot cause a null invocation.
            var handler = sender.CityChanged;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Mirrors OnCityPropertyChanged for Country, raising that instance's CountryChanged with
        /// EventArgs.Empty.
        /// </summary>
        private static void OnCountryPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as AppSettings;
            if (sender == null)
            {
                return;
            }
            var handler = sender.CountryChanged;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A parameterless void delegate type matching Save, so Save can be started through
        /// BeginInvoke.
        /// </summary>
        private delegate void SaveAsyncDelegate();

        /// <summary>
        /// Queues Save on a thread-pool thread and returns at once without waiting for it to
        /// finish; no callback or state object is passed.
        /// </summary>
        public void SaveAsync()
        {
            _saveAsyncDelegate.BeginInvoke(null, null);
        }

        /// <summary>
        /// Parses an XML message whose root holds ip, city, country, longitude, latitude and iso
        /// child elements, and copies them into the matching properties in that order. A null
        /// message returns at once. Any parse failure or missing element ends the method silently:
        /// properties set before that point keep their new values, and LastUpdated is not
        /// refreshed.
        /// </summary>
        public void FetchLocation(string message)
        {
            if (message == null)
            {
                return;
            }
            try
            {
                // Setting XmlResolver to null stops the parser from resolving external entities or
                // DTDs while it loads the message.
                var xmlDocument = new XmlDocument { XmlResolver = null };
                xmlDocument.LoadXml(message);
                var root = xmlDocument.DocumentElement;
                var node = root.SelectSingleNode("ip");
                // If an element is missing, SelectSingleNode returns null and the InnerText access
                // throws into the empty catch below.
                IpAddress = node.InnerText;
                node = root.SelectSingleNode("city");
                // Setting City and then Country runs the Location handler twice. On a first fetch
                // with Country still null and city "Oslo", Location becomes "Oslo, " and then
                // "Oslo, Norway".
                City = node.InnerText;
                node = root.SelectSingleNode("country");
                Country = node.InnerText;
                node = root.SelectSingleNode("longitude");
                // An empty element is skipped, so the old coordinate stays. Otherwise
                // invariant-culture parsing reads "59.91" as 59.91 even under a UI culture whose
                // decimal separator is a comma, and non-numeric text throws FormatException into
                // the catch.
                if (node.InnerText != "")
                {
                    Longitude = double.Parse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                node = root.SelectSingleNode("latitude");
                if (node.InnerText != "")
                {
                    Latitude = double.Parse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                node = root.SelectSingleNode("iso");
                ISOCode = node.InnerText;
                // Reached only when every element above was read, because any earlier exception
                // jumps past this line.
                LastUpdated = DateTime.Now;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes each item as its own line to ExportFilePath, and FileMode.Create replaces any
        /// existing file. It then passes the path to CommonUtils.Print. A null or invalid path, a
        /// null collection or an I/O error is swallowed by the empty catch, and Print is skipped
        /// because the exception jumps past it.
        /// </summary>
        public void SaveLines(ObservableCollection<string> itemCollection)
        {
            try
            {
                using (var fileStream = new FileStream(ExportFilePath, FileMode.Create, FileAccess.Write))
                {
                    // Disposing the writer flushes its buffered text before the stream closes.
                    // Both using blocks end before Print is called, so all lines are on disk at
                    // that point.
                    using (var streamWriter = new StreamWriter(fileStream))
                    {
                        foreach (var item in itemCollection)
                        {
                            streamWriter.WriteLine(item);
                        }
                    }
                }
                CommonUtils.Print(ExportFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Behaves like SaveLines but writes to the path the caller supplies instead of
        /// ExportFilePath. An empty collection still creates or truncates the file, leaving it
        /// empty.
        /// </summary>
        public void SaveLinesToFile(ObservableCollection<string> itemCollection, string path)
        {
            try
            {
                using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    using (var streamWriter = new StreamWriter(fileStream))
                    {
                        foreach (var item in itemCollection)
                        {
                            streamWriter.WriteLine(item);
                        }
                    }
                }
                CommonUtils.Print(path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends one line to ExportFilePath and creates the file if it does not exist, so
        /// repeated calls build up content, whereas SaveLines overwrites. Failures are swallowed
        /// and Print is then skipped.
        /// </summary>
        public void SaveText(string message)
        {
            try
            {
                using (var fileStream = new FileStream(ExportFilePath, FileMode.Append, FileAccess.Write))
                {
                    using (var streamWriter = new StreamWriter(fileStream))
                    {
                        streamWriter.WriteLine(message);
                    }
                }
                CommonUtils.Print(ExportFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Both handlers build the same string, so whichever of City or Country changes, Location
        /// becomes "City, Country". string.Format prints a null argument as empty text: City "Lyon"
        /// with Country null gives "Lyon, ".
        /// </summary>
        private void OnCountryChanged(object sender, EventArgs e)
        {
            Location = string.Format(CultureInfo.CurrentCulture, "{0}, {1}", City, Country);
        }

        private void OnCityChanged(object sender, EventArgs e)
        {
            Location = string.Format(CultureInfo.CurrentCulture, "{0}, {1}", City, Country);
        }
        
        /// <summary>
        /// Reads settings.xml and assigns each setting from the value attribute of its element;
        /// Credentials holds three attributes and ChartSettings/Bound holds two. There is no
        /// try/catch, so a missing file, element or attribute, or an unparsable bool or int, throws
        /// to the caller. Settings assigned before the failing one keep their new values.
        /// </summary>
        private void LoadSettings()
        {
            var xmlDocument = new XmlDocument { XmlResolver = null };
            // The path is built by concatenation: a SettingsFolder of data\ yields
            // data\settings.xml, while data without the separator would yield datasettings.xml.
            xmlDocument.Load(SettingsFolder + "settings.xml");
            var root = xmlDocument.DocumentElement;
            var xmlNode = root.SelectSingleNode("Credentials");
            // bool.Parse accepts only "True" or "False", in any letter case and with surrounding
            // whitespace. Values such as "1" or "yes" throw FormatException.
            ShouldSaveCredentials = bool.Parse(xmlNode.Attributes["rememberMe"].Value);
            Username = xmlNode.Attributes["username"].Value;
            Password = xmlNode.Attributes["password"].Value;
            xmlNode = root.SelectSingleNode("Redial");
            Redial = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("NameResolution");
            NameResolution = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("RevertDns");
            RevertDns = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("Dns");
            Dns = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("WindowsFirewall");
            WindowsFirewall = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("InternetCheck");
            InternetCheck = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("MalwareState");
            MalwareState = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("MalwareActive");
            MalwareActive = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("MalwareKey");
            MalwareKey = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("MalwareUserName");
            MalwareUserName = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("MalwareCountValue");
            MalwareCountValue = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("SmartDNSState");
            SmartDNSState = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("SmartDNSKey");
            SmartDNSKey = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("SmartDNSLogFileRotation");
            SmartDNSLogFileRotation = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("SmartDNSVersion");
            SmartDNSVersion = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("SmartDNSValue");
            SmartDNSValue = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("SmartDNSChannelVersion");
            SmartDNSChannelVersion = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("SmartDNSActive");
            SmartDNSActive = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("OpenVPNVersion");
            OpenVPNVersion = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("NatFirewallState");
            NatFirewallState = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("NatFirewallValue");
            NatFirewallValue = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("RedialInternetCheck");
            RedialInternetCheck = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("StopInternetCheck");
            StopInternetCheck = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("AutoConnect");
            AutoConnect = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("LaunchOnStartup");
            LaunchOnStartup = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("ChartSettings/Unit");
            ChartUnit = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("ChartSettings/Encryption");
            EncryptionState = xmlNode.Attributes["value"].Value;
            xmlNode = root.SelectSingleNode("ChartSettings/PurposeConnect");
            PurposeConnect = bool.Parse(xmlNode.Attributes["value"].Value);
            xmlNode = root.SelectSingleNode("ChartSettings/Bound");
            // Parsed with the invariant number format, so the stored integer reads the same under
            // every culture.
            Bound = int.Parse(xmlNode.Attributes["value"].Value, NumberFormatInfo.InvariantInfo);
            IsChartAutoscaled = bool.Parse(xmlNode.Attributes["isAutoScaled"].Value);
            xmlNode = root.SelectSingleNode("ChartSettings/Duration");
            // The stored number is taken as it is and not checked against the keys of
            // ChartDurations, so a value such as 120 loads even though that table has no label for
            // it.
            ChartDuration = int.Parse(xmlNode.Attributes["value"].Value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Loads settings.xml again on every call and returns the named attribute of the first node
        /// matching nodePath, an XPath relative to the root element. It returns an empty string
        /// when no node matches. A missing file throws, and a matching node without the attribute
        /// makes the indexer return null, so reading Value throws NullReferenceException.
        /// </summary>
        private string GetNodeValue(string nodePath, string attributeName)
        {
            var value = string.Empty;
            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.Load(SettingsFolder + "settings.xml");
            var xmlNode = xmlDocument.DocumentElement.SelectSingleNode(nodePath);
            if (xmlNode != null)
            {
                value = xmlNode.Attributes[attributeName].Value;
            }
            return value;
        }

        /// <summary>
        /// Argument for ChartDurationChanged. Constructing it also writes the duration to the main
        /// window's logger, so it needs Application.Current.MainWindow to be a MainWindow with a
        /// Logger and must be built on the UI thread. Otherwise the constructor throws after
        /// Duration has been set.
        /// </summary>
        public sealed class DurationChangedEventArgs : EventArgs
        {
            public readonly int Duration;

            public DurationChangedEventArgs(int duration)
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;
                Duration = duration;
                // For example, a duration of 600 is logged as "Duration: 600".
                mainWindow.Logger.Log(string.Format("Duration: {0}", duration), true, true);
            }
        }

        /// <summary>
        /// Argument for EncryptionChanged, carrying the new encryption setting as text.
        /// </summary>
        public sealed class EncryptionChangedEventArgs : EventArgs
        {
            public readonly string Encryption;

            public EncryptionChangedEventArgs(string encryption)
            {
                Encryption = encryption;
            }
        }

        /// <summary>
        /// Argument for ChartUnitChanged, carrying the new unit as text.
        /// </summary>
        public sealed class ChartUnitChangedEventArgs : EventArgs
        {
            public readonly string Unit;

            public ChartUnitChangedEventArgs(string unit)
            {
                Unit = unit;
            }
        }

        /// <summary>
        /// Handler types for the events declared above. The city and country handlers take plain
        /// EventArgs because their raisers pass EventArgs.Empty.
        /// </summary>
        public delegate void ChartDurationChangedHandler(object sender, DurationChangedEventArgs e);
        public delegate void ChartUnitChangedHandler(object sender, ChartUnitChangedEventArgs e);
        public delegate void CityChangedHandler(object sender, EventArgs e);
        public delegate void CountryChangedHandler(object sender, EventArgs e);
        public delegate void EncryptionChangedHandler(object sender, EncryptionChangedEventArgs e);
    }
}
