namespace Octopus.Shared.Diagnostics
{
    /// <summary>
    /// Receives the lines logged while it is captured; Close is called when the capture ends.
    /// </summary>
    public interface ILogScope
    {
        void Log(string text);
        void Close();
    }
}
