/*
 * Keeps settings.xml in step with this object. Load reads the file through LoadSettings and only
 * then sets IsReady, so values applied while loading are not written straight back.
 * InitializeBindings attaches value-changed callbacks to three dependency properties. Each
 * callback raises its public event with the new value and then calls SaveWhenReady. Saving builds
 * the whole XML tree with ToXml on the object's dispatcher thread and writes it into
 * SettingsFolder, with AddValue making each single-value element.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace pelvatec.App_Code
{
    public sealed partial class AppSettings
    {
        /// <summary>
        /// Loads settings.xml from SettingsFolder; from then on every chart option change is saved.
        /// </summary>
        public void Load()
        {
            // Because IsReady is set only after LoadSettings, any chart property change made while
            // loading reaches SaveWhenReady with IsReady false and writes nothing.
            LoadSettings();
            IsReady = true;
        }

        /// <summary>
        /// Raises the chart option events when ChartDuration, EncryptionState or ChartUnit changes,
        /// then saves the settings once they are loaded.
        /// </summary>
        private void InitializeBindings()
        {
            // A value-changed callback gets only a sender and plain EventArgs, so each handler
            // below reads the current property back to build its event args.
            DependencyPropertyDescriptor.FromProperty(ChartDurationProperty, typeof (AppSettings)).AddValueChanged(this, OnChartDurationChanged);
            DependencyPropertyDescriptor.FromProperty(EncryptionStateProperty, typeof (AppSettings)).AddValueChanged(this, OnEncryptionStateChanged);
            DependencyPropertyDescriptor.FromProperty(ChartUnitProperty, typeof (AppSettings)).AddValueChanged(this, OnChartUnitChanged);
        }

        private void OnChartDurationChanged(object sender, EventArgs e)
        {
            // Copying the event to a local before the null check means a handler removed between
            // the check and the call cannot turn the call into a null call.
            var handler = ChartDurationChanged;
            if (handler != null)
            {
                handler(this, new DurationChangedEventArgs(ChartDuration));
            }
            // The event is raised before the save check, so listeners hear changes made during
            // loading even though nothing is written then.
            SaveWhenReady();
        }

        private void OnEncryptionStateChanged(object sender, EventArgs e)
        {
            var handler = EncryptionChanged;
            if (handler != null)
            {
                handler(this, new EncryptionChangedEventArgs(EncryptionState));
            }
            SaveWhenReady();
        }

        private void OnChartUnitChanged(object sender, EventArgs e)
        {
            var handler = ChartUnitChanged;
            if (handler != null)
            {
                handler(this, new ChartUnitChangedEventArgs(ChartUnit));
            }
            SaveWhenReady();
        }

        /// <summary>
        /// This is the one gate for saves coming from the change callbacks; before Load finishes, a
        /// change only raises its event.
        /// </summary>
        private void SaveWhenReady()
        {
            if (IsReady)
            {
                SaveAsync();
            }
        }

        /// <summary>
        /// Writes settings.xml in SettingsFolder in the form LoadSettings reads, so a saved file
        /// loads back the same. It runs on a pool thread, so the values are read on the thread that
        /// owns this object.
        /// </summary>
        private void Save()
        {
            // Invoke blocks the pool thread until ToXml has run on the thread that owns this
            // DependencyObject, because its properties can't be read from another thread; only the
            // finished XmlDocument comes back, and the disk write stays off that thread.
            var xmlDocument = Dispatcher.Invoke(new Func<XmlDocument>(ToXml));
            // The path is joined by plain concatenation, so SettingsFolder has to end with a path
            // separator.
            xmlDocument.Save(SettingsFolder + "settings.xml");
        }

        private XmlDocument ToXml()
        {
            var xmlDocument = new XmlDocument();
            // The tree holds a Settings root, a Credentials element with three attributes, one
            // element per connection and feature setting, and a ChartSettings group.
            var root = xmlDocument.AppendChild(xmlDocument.CreateElement("Settings"));
            var credentials = (XmlElement)root.AppendChild(xmlDocument.CreateElement("Credentials"));
            // bool.ToString writes True or False, the same form AddValue gives a flag.
            credentials.SetAttribute("rememberMe", ShouldSaveCredentials.ToString());
            credentials.SetAttribute("username", Username);
            credentials.SetAttribute("password", Password);
            AddValue(root, "Redial", Redial);
            AddValue(root, "NameResolution", NameResolution);
            AddValue(root, "RevertDns", RevertDns);
            AddValue(root, "Dns", Dns);
            AddValue(root, "WindowsFirewall", WindowsFirewall);
            AddValue(root, "InternetCheck", InternetCheck);
            AddValue(root, "MalwareState", MalwareState);
            AddValue(root, "MalwareActive", MalwareActive);
            AddValue(root, "MalwareKey", MalwareKey);
            AddValue(root, "MalwareUserName", MalwareUserName);
            AddValue(root, "MalwareCountValue", MalwareCountValue);
            AddValue(root, "SmartDNSState", SmartDNSState);
            AddValue(root, "SmartDNSKey", SmartDNSKey);
            AddValue(root, "SmartDNSLogFileRotation", SmartDNSLogFileRotation);
            AddValue(root, "SmartDNSVersion", SmartDNSVersion);
            AddValue(root, "SmartDNSValue", SmartDNSValue);
            AddValue(root, "SmartDNSChannelVersion", SmartDNSChannelVersion);
            AddValue(root, "SmartDNSActive", SmartDNSActive);
            AddValue(root, "OpenVPNVersion", OpenVPNVersion);
            AddValue(root, "NatFirewallState", NatFirewallState);
            AddValue(root, "NatFirewallValue", NatFirewallValue);
            AddValue(root, "RedialInternetCheck", RedialInternetCheck);
            AddValue(root, "StopInternetCheck", StopInternetCheck);
            AddValue(root, "AutoConnect", AutoConnect);
            AddValue(root, "LaunchOnStartup", LaunchOnStartup);
            // Chart options sit in their own ChartSettings element, so names like Unit or Duration
            // only need to be unique inside it.
            var chartSettings = root.AppendChild(xmlDocument.CreateElement("ChartSettings"));
            AddValue(chartSettings, "Unit", ChartUnit);
            AddValue(chartSettings, "Encryption", EncryptionState);
            AddValue(chartSettings, "PurposeConnect", PurposeConnect);
            // AddValue returns the new element, so the autoscale flag is carried as a second
            // attribute on Bound rather than as an element of its own.
            AddValue(chartSettings, "Bound", Bound).SetAttribute("isAutoScaled", IsChartAutoscaled.ToString());
            AddValue(chartSettings, "Duration", ChartDuration);
            return xmlDocument;
        }

        /// <summary>
        /// Adds an element holding the setting in its "value" attribute: True or False for a flag,
        /// and invariant digits for a number.
        /// </summary>
        private static XmlElement AddValue(XmlNode parent, string name, object value)
        {
            // Taking the document from the parent's OwnerDocument lets one helper serve both the
            // root and nested groups without being passed the document.
            var xmlElement = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
            // With the invariant culture a double such as 2.5 is written as 2.5 even under a
            // comma-decimal locale, an enum value is written as its member name, and null becomes
            // an empty string.
            xmlElement.SetAttribute("value", Convert.ToString(value, CultureInfo.InvariantCulture));
            return xmlElement;
        }
    }
}
