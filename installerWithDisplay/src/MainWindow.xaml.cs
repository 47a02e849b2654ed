using System.Windows;

namespace installerWithDisplay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The title bar minimizes, closes and drags the window it holds as its owner.
            windowBorderInstaller.SetownerWindowInstaller(borderInstaller, this);
        }
    }
}
