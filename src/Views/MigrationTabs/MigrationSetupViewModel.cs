/*
 * Holds the migration connection string, read from the Windows registry with a local SQL Express
 * string as the fallback argument, and checks it through IDatabaseTester.
 */
using Octopus.Shared.Configuration;
using Octopus.Tools.Migration.Sql;

namespace Octopus.Tools.Views.MigrationTabs
{
    public class MigrationSetupViewModel
    {
        readonly IWindowsRegistry windowsRegistry;
        readonly IDatabaseTester tester;

        public MigrationSetupViewModel(IWindowsRegistry windowsRegistry, IDatabaseTester tester)
        {
            this.windowsRegistry = windowsRegistry;
            this.tester = tester;
        }

        public void Load()
        {
            // Overwrites any earlier value, including one typed into the bound field.
            ConnectionString = windowsRegistry.Get("ConnectionString", "Server=(local)\\SQLEXPRESS;Database=Octopus;Trusted_connection=true");
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Tests the current ConnectionString, which the UI may have changed since Load.
        /// </summary>
        public bool Test(out string error)
        {
            return tester.Test(ConnectionString, out error);
        }
    }
}
