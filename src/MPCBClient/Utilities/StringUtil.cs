using System.Text;

namespace MPCBClient.Utilities
{
    /// <summary>
    /// Turns names from the server into valid Windows file and folder names. The characters are
    /// Windows' own, not those of Path.GetInvalid*Chars, which differ under Mono.
    /// </summary>
    public static class StringUtil
    {
        const string illegalFileChars = "<>:\"/\\|?*";
        const string illegalPathChars = "<>\"|";
        const string illegalNameCharsInPath = ":*?";

        public static string cleanIllegalFileChars(string name)
        {
            return clean(name, illegalFileChars);
        }

        /// <summary>
        /// Keeps the separators of a path; with strict, the characters that only a name may not
        /// hold (: * ?) go too.
        /// </summary>
        public static string cleanIllegalPathChars(string path, bool strict)
        {
            return clean(path, strict ? illegalPathChars + illegalNameCharsInPath : illegalPathChars);
        }

        static string clean(string s, string illegal)
        {
            if (s == null) return null;
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                sb.Append(c < 32 || illegal.IndexOf(c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }
    }
}
