// Stand-in for IIS's application pools and their process model, kept in memory.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated,
        Classic
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem,
        LocalService,
        NetworkService,
        SpecificUser,
        ApplicationPoolIdentity
    }

    [Serializable]
    public class ApplicationPoolCollection : Collection<ApplicationPool>
    {
        public ApplicationPool Add(string name)
        {
            // The new pool keeps the type defaults, AutoStart false and no runtime version, unlike
            // IIS, which gives an added pool the server's pool defaults.
            var pool = new ApplicationPool { Name = name };
            Add(pool);
            return pool;
        }
    }

    [Serializable]
    public class ApplicationPool
    {
        public ApplicationPool()
        {
            ProcessModel = new ApplicationPoolProcessModel();
        }

        public string Name { get; set; }
        public string ManagedRuntimeVersion { get; set; }
        public ManagedPipelineMode ManagedPipelineMode { get; set; }
        public bool AutoStart { get; set; }
        public ApplicationPoolProcessModel ProcessModel { get; private set; }
    }

    [Serializable]
    public class ApplicationPoolProcessModel
    {
        public ProcessModelIdentityType IdentityType { get; set; }
        public bool LoadUserProfile { get; set; }
    }
}
