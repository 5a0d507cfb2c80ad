namespace Octopus.Shared.Configuration
{
    public interface IWindowsRegistry
    {
        /// <summary>
        /// Returns the named value, or defaultValue where the registry holds none.
        /// </summary>
        string Get(string name, string defaultValue);
    }
}
