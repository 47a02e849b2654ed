using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using pelvatec.App_Code;

namespace pelvatec
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly List<Purpose> _purposes = new List<Purpose>();
        private readonly XmlNodeList _countryNodes;

        public MainWindow()
        {
            // The logger comes first: a change of the chart duration logs through it.
            Logger = new Logger();
            InitializeComponent();
            var settings = new AppSettings { SettingsFolder = AppDomain.CurrentDomain.BaseDirectory };
            settings.Load();
            DataContext = settings;

            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "servers.xml");
            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.SelectNodes("Purposes/Purpose"))
            {
                _purposes.Add(new Purpose
                    {
                        Id = int.Parse(xmlNode.Attributes["id"].Value, NumberFormatInfo.InvariantInfo),
                        Name = xmlNode.Attributes["name"].Value
                    });
            }
            _countryNodes = xmlDocument.DocumentElement.SelectNodes("Countries/Country");
            purposeList.ItemsSource = _purposes;
            Country.MainGrid = map;
            ShowCountries(0);
        }

        public Logger Logger { get; private set; }

        private void OnPurposeChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowCountries(((Purpose)purposeList.SelectedItem).Id);
        }

        /// <summary>
        /// Every choice builds the countries again from the server list, then filters them by the
        /// purpose; 0 shows them all.
        /// </summary>
        private void ShowCountries(int purposeId)
        {
            map.Children.Clear();
            foreach (XmlNode countryNode in _countryNodes)
            {
                var marker = Point.Parse(countryNode.Attributes["marker"].Value);
                var country = new Country
                    {
                        Caption = countryNode.Attributes["caption"].Value,
                        Scale = double.Parse(countryNode.Attributes["scale"].Value, NumberStyles.Float, CultureInfo.InvariantCulture),
                        Indicator = new MapIndicator { Margin = new Thickness(marker.X, marker.Y, 0, 0) },
                        Trace = new Polyline { Points = PointCollection.Parse(countryNode.Attributes["trace"].Value), Stroke = Brushes.White },
                        Groups = new List<ServerInfo>()
                    };
                foreach (XmlNode serverNode in countryNode.SelectNodes("Server"))
                {
                    var server = new ServerInfo { Purposes = new List<Purpose>() };
                    foreach (var idText in serverNode.Attributes["purposes"].Value.Split(' '))
                    {
                        int id = int.Parse(idText, NumberFormatInfo.InvariantInfo);
                        server.Purposes.Add(_purposes.Find(purpose => purpose.Id == id));
                    }
                    country.Groups.Add(server);
                }
                country.AddToMap();
                country.RefreshGroups(purposeId);
            }
        }
    }
}
