/*
 * Argument checks that throw ArgumentException naming the argument; null and "" both fail, while a
 * string of spaces passes.
 */
using System;

namespace Octopus.Tools.Migration
{
    public static class Guard
    {
        public static void ArgumentNotNullOrEmpty(string value, string argumentName)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("Value cannot be null or empty.", argumentName);
        }
    }
}
