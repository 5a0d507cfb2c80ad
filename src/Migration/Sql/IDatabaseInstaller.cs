/*
 * Contract to check whether a connection string's database needs installing, and to install it.
 */
namespace Octopus.Tools.Migration.Sql
{
    public interface IDatabaseInstaller
    {
        bool IsInstallRequired(string connectionString);
        bool Install(string connectionString);
    }
}
