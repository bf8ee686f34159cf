using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zebra.Sdk.Util.Internal
{
    public static class RegexUtil
    {
        /// <summary>
        /// Returns the whole match at [0] and each group after it (an empty string for a group
        /// that took nothing), or an empty list when the input does not match.
        /// </summary>
        public static List<string> GetMatches(string regex, string input)
        {
            Match match = Regex.Match(input, regex);
            return match.Success ? match.Groups.Cast<Group>().Select(g => g.Value).ToList() : new List<string>();
        }
    }
}
