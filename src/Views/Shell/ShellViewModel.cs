/*
 * Keeps the wizard's position as an index into tabs; Next and Back ask the current tab before
 * changing SelectedIndex, whose setter also raises a change notice for CanGoBack, as that is
 * derived from the index.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Octopus.Tools.Views.Shell
{
    /// <summary>
    /// Moves between the wizard's tabs in the order they were added, asking the current tab first.
    /// </summary>
    public class ShellViewModel : INotifyPropertyChanged
    {
        readonly List<ITab> tabs = new List<ITab>();
        int selectedIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
                OnPropertyChanged("CanGoBack");
            }
        }

        public bool CanGoBack
        {
            get { return selectedIndex > 0; }
        }

        public void AddTab(ITab tab)
        {
            tabs.Add(tab);
        }

        /// <summary>
        /// Returns true when Next was taken on the last tab, which finishes the wizard.
        /// </summary>
        public bool Next()
        {
            // With no tab added, index 0 is out of range and this throws.
            var tab = tabs[selectedIndex];
            if (!tab.IsNextEnabled)
                return false;

            var e = new CancelEventArgs();
            tab.OnNext(e);
            if (e.Cancel)
                return false;

            // On the last tab the index stays put and true tells the caller to finish: with three
            // tabs, Next moves 0 to 1 and 1 to 2, and on 2 returns true.
            if (selectedIndex == tabs.Count - 1)
                return true;

            SelectedIndex = selectedIndex + 1;
            return false;
        }

        public void Back()
        {
            // At index 0 Back returns before asking the tab, so OnBack is never called on the
            // first tab.
            if (!CanGoBack)
                return;

            var e = new CancelEventArgs();
            tabs[selectedIndex].OnBack(e);
            if (!e.Cancel)
                SelectedIndex = selectedIndex - 1;
        }

        void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
