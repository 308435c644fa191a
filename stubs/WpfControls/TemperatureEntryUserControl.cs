// Stand-in for the maker's WPF control library (assembly WpfControls): the temperature entry box
// that the dialog and settings views name.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex.WpfControls
{
    /// <summary>
    /// A text box for a temperature: the typed number becomes Temperature in the units last bound
    /// (null while the text is not a number).
    /// </summary>
    public class TemperatureEntryUserControl : UserControl
    {
        public static readonly DependencyProperty TemperatureProperty = DependencyProperty.Register(nameof(Temperature), typeof(Temperature),
            typeof(TemperatureEntryUserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTemperatureChanged));

        private TemperatureUnits units = TemperatureUnits.Kelvin;

        public TemperatureEntryUserControl()
        {
            Content = TemperatureTextBox;
            TemperatureTextBox.TextChanged += (sender, e) => Temperature = Parse(TemperatureTextBox.Text) is double value ? new Temperature(value, units) : null;
        }

        public TextBox TemperatureTextBox { get; } = new TextBox();

        public Temperature Temperature
        {
            get => (Temperature) GetValue(TemperatureProperty);
            set => SetValue(TemperatureProperty, value);
        }

        private static double? Parse(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ? value : null;

        private static void OnTemperatureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TemperatureEntryUserControl) d;
            var temperature = (Temperature) e.NewValue;
            control.units = temperature?.Units ?? control.units;
            if (temperature != null && Parse(control.TemperatureTextBox.Text) != temperature.Value)
            {
                control.TemperatureTextBox.Text = temperature.Value?.ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
