/*
 * Checks the setup page's view model on this machine: Load goes through the real registry reader,
 * and Test against a port where no server answers must fail with a message.
 */
using Octopus.Shared.Configuration;
using Octopus.Tools.Migration.Sql;
using Octopus.Tools.Views.MigrationTabs;
using Xunit;

namespace Octopus.Tools.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void LoadGivesTheDefaultAndTestReportsAnUnreachableServer()
        {
            var viewModel = new MigrationSetupViewModel(new WindowsRegistry(), new DatabaseTester());

            viewModel.Load();
            // Passes only where the registry supplies no other connection string.
            Assert.Equal("Server=(local)\\SQLEXPRESS;Database=Octopus;Trusted_connection=true", viewModel.ConnectionString);

            viewModel.ConnectionString = "Server=127.0.0.1,1;Database=Octopus;User Id=sa;Password=none";
            string error;
            Assert.False(viewModel.Test(out error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
