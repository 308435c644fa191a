using System;
using System.Windows;
using PrisaDex.ViewModels;


namespace PrisaDex.Views
{
    /// <summary>
    /// Interaction logic for the Change336ControlParametersDialog.xaml
    /// </summary>
    public partial class Change336ControlParametersDialog : Window
    {
        /// <summary>
        /// The view model supplies the dialog result and the validation used by the OK command.
        /// </summary>
        public Change336ControlParametersDialog(Change336ControlParametersDialogViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            // Window.DialogResult cannot be bound, so the view model's value is handed on here.
            viewModel.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(viewModel.DialogResult)) DialogResult = viewModel.DialogResult; };
        }

        private void SetPointTemperature_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the existing value on focus, so typing replaces it.
            SetPointTemperature.TemperatureTextBox.SelectAll();
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            // Sets focus each time the window is activated, so the temperature box is ready for
            // entry.
            SetPointTemperature.TemperatureTextBox.Focus();
        }
    }
}
