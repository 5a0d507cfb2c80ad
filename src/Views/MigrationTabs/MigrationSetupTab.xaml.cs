/*
 * First wizard tab, which binds to the view model, loads the connection string and lets the user
 * test it. A failed test turns the database group box red, shows the error in a dialog and keeps
 * Next disabled. A passing test turns it green and enables Next.
 */
using System.ComponentModel;
using System.Windows;
using Octopus.Tools.Views.Shell;

namespace Octopus.Tools.Views.MigrationTabs
{
    public partial class MigrationSetupTab : ITab
    {
        /// <summary>
        /// Defaults to false, so Next needs a passing test first.
        /// </summary>
        public static readonly DependencyProperty IsNextEnabledProperty = DependencyProperty.Register(
            "IsNextEnabled", typeof (bool), typeof (MigrationSetupTab), new PropertyMetadata(false));

        private readonly MigrationSetupViewModel viewModel;

        public MigrationSetupTab(MigrationSetupViewModel viewModel)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;

            viewModel.Load();
        }

        public bool IsNextEnabled
        {
            get { return (bool) GetValue(IsNextEnabledProperty); }
            set { SetValue(IsNextEnabledProperty, value); }
        }

        public void OnNext(CancelEventArgs e)
        {
        }

        public void OnBack(CancelEventArgs e)
        {
        }

        void TestClicked(object sender, RoutedEventArgs e)
        {
            string error;
            var success = viewModel.Test(out error);
            if (!success)
            {
                // FindResource throws if the named style is missing from the resources in scope.
                sqlDatabaseSection.Style = (Style) FindResource("GroupBox.Red");
                MessageBox.Show(Window.GetWindow(this), "Unable to connect to database: " + error,
                    "Octopus Beta Migration Tool", MessageBoxButton.OK, MessageBoxImage.Hand);
                resultText.Text = "Failed";
                // The full error stays in the tooltip while the visible text is just "Failed".
                resultText.ToolTip = error;
                IsNextEnabled = false;
            }
            else
            {
                sqlDatabaseSection.Style = (Style) FindResource("GroupBox.Green");
                resultText.Text = "Success!";
                resultText.ToolTip = null;
                // A later failed test sets this back to false, so Next follows the most recent
                // result.
                IsNextEnabled = true;
            }
        }
    }
}
