/*
 * Tests a SQL Server connection string by opening a connection and running "select 1", turning any
 * exception into a false result with its message in error.
 */
namespace Octopus.Tools.Migration.Sql
{
    using System;
    using System.Data.SqlClient;

    public class DatabaseTester : IDatabaseTester
    {
        public bool Test(string connectionString, out string error)
        {
            try
            {
                AttemptVerySimpleQuery(connectionString);
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                // error is null on success and holds the exception message on failure.
                error = ex.Message;
                return false;
            }
        }

        void AttemptVerySimpleQuery(string connectionString)
        {
            // A 5-second connect timeout, no pooling and no enlistment make a failed test return
            // quickly and leave no pooled connection behind.
            connectionString = new SqlConnectionStringBuilder(connectionString)
            {
                ConnectTimeout = 5,
                Enlist = false,
                Pooling = false
            }.ToString();

            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var cmd = new SqlCommand("select 1", cn);
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }
    }
}
