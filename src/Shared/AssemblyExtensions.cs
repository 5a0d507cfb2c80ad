using System;
using System.Reflection;

namespace Octopus.Shared
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The local file path of the assembly, from its code base.
        /// </summary>
        public static string FullLocalPath(this Assembly assembly)
        {
            return new Uri(assembly.CodeBase).LocalPath;
        }
    }
}
