/*
 * Code-behind for one input row of the monitor pane. It binds to an InputMonitorViewModel and
 * forwards Refresh and SetNotConnectedValues to it. A mouse-up on the row runs the
 * change-control-parameters command, but only when the input has an output.
 */
namespace PrisaDex.MonitorPane
{
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class InputMonitor : UserControl
    {
        private readonly InputMonitorViewModel viewModel;

        public InputMonitor(InputMonitorViewModel viewModel)
        {
            this.InitializeComponent();

            this.DataContext = viewModel;

            // The field is kept alongside DataContext so the forwarding methods do not need to
            // cast it.
            this.viewModel = viewModel;
        }

        public void Refresh()
        {
            this.viewModel.Refresh();
        }

        public void SetNotConnectedValues()
        {
            this.viewModel.SetNotConnectedValues();
        }
        private void InputMonitor_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Rows without an output ignore clicks before the command is reached.
            if (!this.viewModel.HasAssociatedOutput)
            {
                return;
            }
            this.viewModel.ChangeControlParametersCommand.Execute();
        }
    }
}
