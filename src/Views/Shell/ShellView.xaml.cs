/*
 * AddTab registers each page with the view model and as a TabItem in the same order, so one index
 * means the same page in both; the Back and Next handlers leave every decision to the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Octopus.Tools.Views.Shell
{
    /// <summary>
    /// The wizard window: the tabs in the order added, with Back and Next below them.
    /// </summary>
    public partial class ShellView : Window
    {
        readonly ShellViewModel viewModel;

        public ShellView(string title, ShellViewModel viewModel)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            Title = title;
            DataContext = viewModel;
        }

        public void AddTab(string header, ITab tab)
        {
            viewModel.AddTab(tab);
            tabs.Items.Add(new TabItem { Header = header, Content = tab });
        }

        void NextClicked(object sender, RoutedEventArgs e)
        {
            // True comes only after the last tab accepted Next, so the window closes then.
            if (viewModel.Next())
                Close();
        }

        void BackClicked(object sender, RoutedEventArgs e)
        {
            viewModel.Back();
        }
    }
}
