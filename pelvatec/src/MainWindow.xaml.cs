/*
 * Builds the main window's map from the application folder. It loads the settings and makes them
 * the data context, then reads the purposes from servers.xml into the purpose list. It then
 * creates a Country for each country node, with its marker, outline and servers. Each server's
 * purposes are looked up by id among the purposes read first, so that order matters. Choosing a
 * purpose makes every country refresh its groups for that id.
 */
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
        /// <summary>
        /// This list is filled from servers.xml before any country is read, and AddCountries
        /// resolves each server's purpose ids against it.
        /// </summary>
        private readonly List<Purpose> _purposes = new List<Purpose>();
        private readonly List<Country> _countries = new List<Country>();

        public MainWindow()
        {
            // The logger comes first: a change of the chart duration logs through it.
            Logger = new Logger();
            InitializeComponent();
            var settings = new AppSettings { SettingsFolder = AppDomain.CurrentDomain.BaseDirectory };
            settings.Load();
            DataContext = settings;

            // A null XmlResolver stops the load from fetching external DTDs or entities named in
            // the file.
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
            purposeList.ItemsSource = _purposes;
            // MainGrid is static on Country and must be set before AddCountries, because each
            // country's AddToMap adds its line and marker to it.
            Country.MainGrid = map;
            AddCountries(xmlDocument.DocumentElement.SelectNodes("Countries/Country"));
        }

        public Logger Logger { get; private set; }

        private void OnPurposeChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is bound to _purposes, so its selected item is one of those Purpose
            // objects.
            var purposeId = ((Purpose)purposeList.SelectedItem).Id;
            foreach (var country in _countries)
            {
                country.RefreshGroups(purposeId);
            }
        }

        /// <summary>
        /// Puts each country of the server list on the map once, with all its servers; a purpose
        /// choice then filters them.
        /// </summary>
        private void AddCountries(XmlNodeList countryNodes)
        {
            foreach (XmlNode countryNode in countryNodes)
            {
                // Point.Parse reads the marker as x,y; for example 120,45 becomes a margin of 120
                // left and 45 top, which places the marker on the grid.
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
                    // The purposes attribute holds space-separated ids, so "1 3" adds purposes 1
                    // and 3. Split keeps empty parts, so a doubled space makes int.Parse throw,
                    // and an id missing from the list makes Find add null.
                    foreach (var idText in serverNode.Attributes["purposes"].Value.Split(' '))
                    {
                        int id = int.Parse(idText, NumberFormatInfo.InvariantInfo);
                        server.Purposes.Add(_purposes.Find(purpose => purpose.Id == id));
                    }
                    country.Groups.Add(server);
                }
                // The country goes on the map only after all of its servers are in Groups.
                country.AddToMap();
                _countries.Add(country);
            }
        }
    }
}
