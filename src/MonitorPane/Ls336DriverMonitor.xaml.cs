/*
 * View for the LS336 monitor pane; it only loads its XAML and binds to the view model it is given.
 */
namespace PrisaDex.MonitorPane
{
    using System.Windows.Controls;

    public partial class Ls336DriverMonitor : UserControl
    {
        public Ls336DriverMonitor(Ls336DriverMonitorViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
