/*
 * Models one map region, drawn as an Indicator plus a Polyline Trace, and the servers it holds.
 * Hovering the Indicator puts a white glow on both shapes, and moving away sets that glow's
 * opacity to zero. RefreshGroups narrows Groups to the servers offering one purpose, hides or
 * shows the region to match, and then rebuilds the Indicator's tooltip from the new Groups.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Documents;
namespace pelvatec.App_Code
{
    public sealed partial class Country
    {
        public static Grid MainGrid;
        public List<ServerInfo> Groups;
        /// <summary>
        /// Stays null until the first RefreshGroups call, which stores the Groups list of that
        /// moment here as the unfiltered set.
        /// </summary>
        private List<ServerInfo> allGroups;
        public MapIndicator Indicator;
        public ToolTip HoverTip;
        public Polyline Trace;
        public string Caption;
        public double Scale;
        public int Priority;
        public int Level;
        public int Offset;
        public int Span;
        void OnIndicatorMouseEnter(object sender, MouseEventArgs args)
        {
            DropShadowEffect shadow = new DropShadowEffect { Color = Colors.White, Opacity = 0.5 };
            Indicator.Effect = shadow;
            Trace.Effect = shadow;
        }
        void OnIndicatorMouseLeave(object sender, MouseEventArgs args)
        {
            // The effect is replaced by a fully transparent shadow rather than removed, so the
            // glow disappears but an Effect stays set.
            DropShadowEffect shadow = new DropShadowEffect { Color = Colors.White, Opacity = 0 };
            Indicator.Effect = shadow;
            Trace.Effect = shadow;
        }
        public void BuildTooltipContent()
        {
            SolidColorBrush transparent = new SolidColorBrush(Colors.Transparent);
            var label = new TextBlock();
            // Only a region with exactly one server gets a caption, and any other count leaves the
            // label text empty.
            if (Groups.Count == 1) { label.Text = Caption; }
            label.TextWrapping = TextWrapping.WrapWithOverflow;
            label.Width = 30;
            label.FlowDirection = FlowDirection.LeftToRight;
            label.Padding = new Thickness(12, 7, 10, 2);
            label.VerticalAlignment = VerticalAlignment.Center;
            label.FontStretch = FontStretches.UltraExpanded;
            label.Margin = new Thickness(0, 15, 0, 3);
            label.FontSize = 10;
            label.TextAlignment = TextAlignment.Center;
            label.Foreground = new SolidColorBrush(Colors.White);
            // The image is loaded from a resource compiled into the named assembly, and
            // Stretch.Fill sizes it to the label.
            label.Background = new ImageBrush(LoadPackImage("pelvatec", "Resources/Images/Green_tool_tip.png")) { Stretch = Stretch.Fill, TileMode = TileMode.None };
            var panel = new DockPanel { Background = transparent, };
            panel.Children.Add(label);
            ToolTip toolTip = new ToolTip
            {
                BorderThickness = new Thickness(0),
                HasDropShadow = false,
                Background = transparent,
                BorderBrush = transparent,
                Foreground = transparent,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Right,
                HorizontalAlignment = HorizontalAlignment.Right,
                HorizontalOffset = -17d / Scale + 3d * Scale,
                VerticalOffset = -10d / Scale,
                FlowDirection = FlowDirection.RightToLeft,
                StaysOpen = false,
            };
            toolTip.Content = panel;
            Indicator.ToolTip = toolTip;
        }
        public ImageSource LoadPackImage(string assemblyName, string resourcePath)
        {
            return new BitmapImage(new Uri($"pack://application:,,,/{assemblyName};component/{resourcePath}", UriKind.RelativeOrAbsolute));
        }
        public void RefreshGroups(int purposeId = 0)
        {
            // Each call starts again from the servers Groups held at the first call, and a
            // purposeId of 0 means no filtering, so Groups is whole again and the region is shown.
            if (allGroups == null) allGroups = Groups;
            Groups = allGroups;
            if (purposeId != 0)
            {
                List<ServerInfo> matches = new List<ServerInfo>();
                foreach (ServerInfo server in Groups)
                    foreach (Purpose purpose in server.Purposes)
                        if (purpose.Id == purposeId) { matches.Add(server); break; }
                Groups = matches;
                // Only HideRegion and ShowRegion depend on the condition, and BuildTooltipContent
                // runs after either of them.
                if (Groups.Count == 0) HideRegion(); else ShowRegion(); BuildTooltipContent();
                return;
            }
            ShowRegion(); BuildTooltipContent();
        }
        public void HideRegion()
        {
            // The toggle is also unchecked, so a hidden region does not stay selected.
            Trace.Visibility = Visibility.Hidden; Indicator.Visibility = Visibility.Hidden; Indicator.Toggle.IsChecked = false;
        }
    }
}
