/*
 * Contract to test a connection string, returning false with an error text when it fails.
 */
namespace Octopus.Tools.Migration.Sql
{
    public interface IDatabaseTester
    {
        bool Test(string connectionString, out string error);
    }
}
