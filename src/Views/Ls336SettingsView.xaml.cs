using System.Windows.Controls;
using PrisaDex.ViewModels;

namespace PrisaDex.Views
{
    /// <summary>
    /// The LS336 settings user interface.
    /// </summary>
    public partial class Ls336SettingsView : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls336SettingsView"/> class.
        /// </summary>
        /// <param name="viewModel">The view model bound to this instance.</param>
        public Ls336SettingsView(Ls336SettingsViewModel viewModel)
        {
            // The view model is set as DataContext after InitializeComponent, so bindings resolve
            // against it.
            InitializeComponent();

            DataContext = viewModel;
        }

        #endregion
    }
}
