using System.Text.RegularExpressions;

namespace ZalvaTix.Classes
{
    public static class WildcardMatch
    {
        /// <summary>
        /// True when the text matches the pattern, where '*' stands for any run of characters and
        /// '?' for one character. Example: "btnSave_2" matches "btnSave*".
        /// </summary>
        public static bool EqualsWildcard(string text, string pattern)
        {
            if (text == null || pattern == null)
            {
                return text == pattern;
            }
            string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.Singleline);
        }
    }
}
