/*
 * Resolves a few named assemblies from the program's own folder, choosing a 32-bit or 64-bit file
 * by pointer size. GlobalAssemblyResolve has the ResolveEventHandler signature. On its first call
 * it fills a name-to-paths table, then matches the simple name before the first comma and loads
 * the file with Assembly.LoadFile. Unknown names return null, and so do load failures once they
 * are logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using MellaTix.Utilities;

namespace SharedStack
{
    public static class AssemblyResolve
    {
        static Dictionary<String, DllResolveItem> _dlls = new Dictionary<string, DllResolveItem>();
        static bool _initDone = false;
        static string basePath = "";
        static void initList()
        {
            if (_initDone) return;

            basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _dlls["System.Data.SQLite"] = new DllResolveItem(@"x86\System.Data.SQLite.dll", @"x64\System.Data.SQLite.dll");
            _dlls["System.Data.SQLite.Linq"] = new DllResolveItem(@"System.Data.SQLite.Linq.dll", @"System.Data.SQLite.Linq.dll");
            _dlls["Crypto"] = new DllResolveItem(@"Crypto32.dll", @"Crypto64.dll");
            

            _initDone = true;
        }

        public static Assembly GlobalAssemblyResolve(Object sender, ResolveEventArgs args)
        {
            initList();

            try
            {
                // A full name such as "System.Data.SQLite, Culture=neutral" yields the key
                // System.Data.SQLite.
                string[] nameParts = args.Name.Split(',');
                if (nameParts.Length > 0 && _dlls.ContainsKey(nameParts[0]))
                {
                    return Assembly.LoadFile(_dlls[nameParts[0]].getPath(basePath));
                }

            }
            catch (Exception e)
            {
                LoggerM.logException(e, LoggerM.LogFile.CORE);
            }

            return null;
        }

        public static bool Is64Bit
        {
            get
            {
                // IntPtr is 8 bytes in a 64-bit process and 4 in a 32-bit one.
                return Marshal.SizeOf(typeof(IntPtr)) == 8;
            }
        }           
    }

    class DllResolveItem
    {
        public string path32 { get; set; }
        public string path64 { get; set; }

        public DllResolveItem(string path32, string path64)
        {
            this.path32 = path32;
            this.path64 = path64;
        }

        public string getPath(string basePath)
        {
            // Returns basePath joined with path64 when Is64Bit, else with path32; for Crypto in a
            // 64-bit process that gives Crypto64.dll.
            return AssemblyResolve.Is64Bit ? Path.Combine(basePath, path64) : Path.Combine(basePath, path32);
        }
    }
}
