using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GalteRo
{
    /// <summary>
    /// Shortcuts for reading matches out of camera replies
    /// </summary>
    public static class RegexExtensions
    {
        /// <summary>
        /// Returns the first match of pattern in input, or null when there is none.
        /// </summary>
        public static String getMatchedString(String pattern, String input)
        {
            Match match = Regex.Match(input, pattern);
            if (match.Success)
            {
                return match.Value;
            }

            return null;
        }

        /// <summary>
        /// Returns every match of pattern in input, in order; an empty list when there is none.
        /// </summary>
        public static List<String> getMatchedStrings(String pattern, String input)
        {
            List<String> matches = new List<String>();
            foreach (Match match in Regex.Matches(input, pattern))
            {
                matches.Add(match.Value);
            }

            return matches;
        }
    }
}
