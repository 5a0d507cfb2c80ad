// Stand-in for IIS's configuration API: one in-memory IIS configuration per process. Each
// ServerManager works on its own copy, which CommitChanges makes the one a new manager sees.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        static readonly object Sync = new object();
        static IisState committed = new IisState();

        readonly IisState state;

        public ServerManager()
        {
            lock (Sync)
                state = Copy(committed);
        }

        public SiteCollection Sites
        {
            get { return state.Sites; }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return state.ApplicationPools; }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return state.Configuration;
        }

        public void CommitChanges()
        {
            lock (Sync)
                committed = Copy(state);
        }

        /// <summary>
        /// Does nothing here, while the real ServerManager releases its hold on the IIS
        /// configuration system when disposed.
        /// </summary>
        public void Dispose()
        {
        }

        static IisState Copy(IisState source)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (IisState) formatter.Deserialize(stream);
            }
        }

        [Serializable]
        class IisState
        {
            public readonly SiteCollection Sites = new SiteCollection();
            public readonly ApplicationPoolCollection ApplicationPools = new ApplicationPoolCollection();
            public readonly Configuration Configuration = new Configuration();
        }
    }
}
