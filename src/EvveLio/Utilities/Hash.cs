using System.Text;

namespace EvveLio.Utilities
{
    public static class Hash
    {
        // lower-case hex MD5 of the text's UTF-8 bytes
        public static string MD5(string text)
        {
            return FileManager.getMD5FromByteArray(Encoding.UTF8.GetBytes(text));
        }
    }
}
