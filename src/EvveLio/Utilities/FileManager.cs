/*
 * Holds one process-wide working directory, which starts at the system temp path, and turns byte
 * arrays into MD5 hex.
 */
using System;
using System.IO;

namespace EvveLio.Utilities
{
    public static class FileManager
    {
        static string _workingDir = Path.GetTempPath();

        public static string getWorkingDir()
        {
            return _workingDir;
        }

        public static void setWorkingDir(string dir)
        {
            // Replaces the directory for every caller; the value is stored as given.
            _workingDir = dir;
        }

        // lower-case hex MD5 of the bytes
        public static string getMD5FromByteArray(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // The 16 hash bytes give 32 hex characters.
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
