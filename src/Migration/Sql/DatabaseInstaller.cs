/*
 * Checks and applies schema upgrades to a SQL Server database with DbUp, using ".sql" scripts
 * embedded in this assembly. IsInstallRequired and Install each build a fresh upgrade engine
 * through GetUpgrader, which loads the scripts, renames their resource prefix, journals applied
 * scripts in dbo.SchemaVersions and routes DbUp's output to log4net through the nested Log4NetLog
 * adapter. Install reports a failed upgrade by logging the error and returning false.
 */
namespace Octopus.Tools.Migration.Sql
{
    using System.Linq;
    using DbUp;
    using DbUp.Engine.Output;
    using DbUp.ScriptProviders;
    using DbUp.SqlServer;
    using log4net;
    using DbUp.Engine;

    public class DatabaseInstaller : IDatabaseInstaller
    {
        readonly ILog log;

        public DatabaseInstaller(ILog log)
        {
            this.log = log;
        }

        public bool IsInstallRequired(string connectionString)
        {
            log.Info("Checking whether the database schema is up to date...");
            return GetUpgrader(connectionString).IsUpgradeRequired();
        }

        public bool Install(string connectionString)
        {
            log.Info("Upgrading the database schema...");
            var result = GetUpgrader(connectionString).PerformUpgrade();
            if (result.Successful)
            {
                log.Info("Database is up to date");
                return true;
            }

            // The failure is logged at Info level, and the caller only learns of it from the false
            // return value.
            log.Info("Database upgrade failed: " + result.Error);
            return false;
        }

        private UpgradeEngine GetUpgrader(string connectionString)
        {
            // Only embedded resources whose names end in ".sql" are taken as scripts.
            var scripts = new EmbeddedScriptProvider(GetType().Assembly, f => f.EndsWith(".sql")).GetScripts(new SqlConnectionManager(connectionString));

            // Rename migration scripts
            scripts = scripts.Select(script => new SqlScript(script.Name.Replace("Octopus.Tools.Migration.Sql.Scripts.", "Octopus.Core.Persistance.Database.Scripts."), script.Contents)).ToList();

            // DbUp compares script names against those recorded in dbo.SchemaVersions to decide
            // what still has to run, so the renamed prefix above decides which scripts count as
            // already applied.
            var upgrader =
                DeployChanges.To
                    .SqlDatabase(connectionString)
                    .JournalToSqlTable("dbo", "SchemaVersions")
                    .WithScripts(scripts)
                    .LogTo(new Log4NetLog(log))
                    .Build();
            return upgrader;
        }

        /// <summary>
        /// Adapts DbUp's logging to log4net; trace and debug messages both go to the Debug level.
        /// </summary>
        internal class Log4NetLog : IUpgradeLog
        {
            private readonly ILog log;

            public Log4NetLog(ILog log)
            {
                this.log = log;
            }

            public void LogTrace(string format, params object[] args)
            {
                this.log.DebugFormat(format, args);
            }

            public void LogDebug(string format, params object[] args)
            {
                this.log.DebugFormat(format, args);
            }

            public void LogInformation(string format, params object[] args)
            {
                this.log.InfoFormat(format, args);
            }

            public void LogError(string format, params object[] args)
            {
                this.log.ErrorFormat(format, args);
            }

            public void LogError(System.Exception ex, string format, params object[] args)
            {
                // The message is formatted first so the exception can be passed separately to
                // log4net and logged together with its details.
                this.log.Error(string.Format(format, args), ex);
            }

            public void LogWarning(string format, params object[] args)
            {
                this.log.WarnFormat(format, args);
            }
        }
    }
}
