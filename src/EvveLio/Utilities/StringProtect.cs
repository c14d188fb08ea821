using System;
using System.Text;

namespace EvveLio.Utilities
{
    /// <summary>
    /// Reads values kept by older clients as plain base64 text; the purpose name is not part of
    /// that format.
    /// </summary>
    public static class StringProtect
    {
        public static string unprotect(string value, string purpose)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value.Trim()));
        }
    }
}
