/*
 * One shared log4net logger named "Octopus" for the whole program.
 */
using log4net;

namespace Octopus.Shared.Diagnostics
{
    public static class Logger
    {
        public static readonly ILog Default = LogManager.GetLogger("Octopus");
    }
}
