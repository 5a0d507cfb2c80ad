using System.ComponentModel;

namespace Octopus.Tools.Views.Shell
{
    /// <summary>
    /// A page of the wizard; OnNext and OnBack may cancel the move.
    /// </summary>
    public interface ITab
    {
        bool IsNextEnabled { get; }
        void OnNext(CancelEventArgs e);
        void OnBack(CancelEventArgs e);
    }
}
