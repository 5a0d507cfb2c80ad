/*
 * Reads one string value per call from the Octopus key, opening and closing the key each time.
 */
using Microsoft.Win32;

namespace Octopus.Shared.Configuration
{
    /// <summary>
    /// Reads the values under HKEY_LOCAL_MACHINE\Software\Octopus.
    /// </summary>
    public class WindowsRegistry : IWindowsRegistry
    {
        const string KeyName = @"Software\Octopus";

        public string Get(string name, string defaultValue)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(KeyName))
            {
                // A missing key, a missing value or a value that is not a string all give
                // defaultValue.
                var value = key == null ? null : key.GetValue(name) as string;
                return value ?? defaultValue;
            }
        }
    }
}
