/*
 * Provides a title bar for an installer window: minimize, close and drag-to-move all act on the
 * window stored in the owner property, which must be set before any of these events fire.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace installerWithDisplay
{
    /// <summary>
    /// Interaction logic for windowBorderInstaller.xaml
    /// </summary>
    public partial class windowBorderInstaller : UserControl
    {
        #region DependencyProperty

        /// <summary>
        /// Defaults to null; the handlers below call the owner directly, so it has to be assigned
        /// first.
        /// </summary>
        public static readonly DependencyProperty ownerWindowInstallerProperty =
            DependencyProperty.Register("ownerWindowInstaller", typeof(Window), typeof(windowBorderInstaller), new PropertyMetadata(null));

        public static void SetownerWindowInstaller(UIElement element, Window value)
        {
            element.SetValue(ownerWindowInstallerProperty, value);
        }
        public static Window GetownerWindowInstaller(UIElement element)
        {
            return (Window)element.GetValue(ownerWindowInstallerProperty);
        }
        #endregion

        #region RoutedProperties

        /// <summary>
        /// Wraps the same property as the static accessors, so either path sets the window the
        /// handlers use.
        /// </summary>
        private Window myOwner
        {
            get { return (Window)GetValue(ownerWindowInstallerProperty); }
            set { SetValue(ownerWindowInstallerProperty, value); }
        }

        #endregion
        public windowBorderInstaller()
        {
            InitializeComponent();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            myOwner.WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            myOwner.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, so it is called from the mouse-down handler.
            myOwner.DragMove();
        }
    }
}
