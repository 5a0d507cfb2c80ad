using Raven.Client;

namespace Octopus.Tools.Migration
{
    public static class QueryExtensions
    {
        /// <summary>
        /// Waits for non-stale results, so documents saved by earlier importers are seen.
        /// </summary>
        public static IRavenQueryable<T> WaitForAges<T>(this IRavenQueryable<T> query)
        {
            return query.Customize(c => c.WaitForNonStaleResults());
        }
    }
}
