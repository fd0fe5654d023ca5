/*
 * Sets up the main window as a fixed-size, screen-centred dialog whose bindings read from a new
 * MainWindowViewModel.
 */
using System.Windows;

namespace Freedom.Deployment;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        ResizeMode = ResizeMode.NoResize;
        WindowStyle = WindowStyle.SingleBorderWindow;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        DataContext = new MainWindowViewModel();
    }
}
