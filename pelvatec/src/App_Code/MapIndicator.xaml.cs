using System.Windows.Controls;

namespace pelvatec.App_Code
{
    /// <summary>
    /// A country's marker on the map; its Margin places it on Country.MainGrid.
    /// </summary>
    public partial class MapIndicator : UserControl
    {
        public MapIndicator()
        {
            InitializeComponent();
        }
    }
}
