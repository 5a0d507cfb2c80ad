using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Octopus.Portal.Models.Shared
{
    public static class SlugGenerator
    {
        /// <summary>
        /// Lower-cases the name and joins its runs of letters and digits with dashes; where the
        /// slug is taken, "-1", "-2" and so on is added until one is free.
        /// </summary>
        public static string GenerateSlug(string name, Func<string, bool> isTaken)
        {
            var slug = Regex.Replace((name ?? string.Empty).ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
            var candidate = slug;
            for (var i = 1; isTaken(candidate); i++)
            {
                candidate = slug + "-" + i.ToString(CultureInfo.InvariantCulture);
            }
            return candidate;
        }
    }
}
