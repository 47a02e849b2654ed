using System.Windows;

namespace pelvatec.App_Code
{
    public sealed partial class Country
    {
        /// <summary>
        /// Puts the line and the marker on MainGrid, highlights them while the mouse is over the
        /// marker, and builds the marker's tooltip.
        /// </summary>
        public void AddToMap()
        {
            MainGrid.Children.Add(Trace);
            MainGrid.Children.Add(Indicator);
            Indicator.MouseEnter += OnIndicatorMouseEnter;
            Indicator.MouseLeave += OnIndicatorMouseLeave;
            BuildTooltipContent();
        }

        /// <summary>
        /// Shows the marker and its line again after HideRegion hid them.
        /// </summary>
        public void ShowRegion()
        {
            Trace.Visibility = Visibility.Visible; Indicator.Visibility = Visibility.Visible;
        }
    }
}
