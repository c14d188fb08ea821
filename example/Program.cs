// A caller of the library: signs in to the web API at the given address, uploads a file under the
// device root, lists that folder, downloads the file back and prints both checksums.
using System;
using System.IO;
using EvveLio;
using EvveLio.Request;
using EvveLio.Request.RequestObjects;
using EvveLio.Utilities;

namespace Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Needs exactly two arguments, the server address and a file that exists; otherwise it
            // prints usage and exits with 1.
            if (args.Length != 2 || !File.Exists(args[1]))
            {
                Console.WriteLine("usage: Example.exe HOST:PORT FILE   (the address of the running web API stand-in)");
                return 1;
            }
            var client = new Client("", "example-app", Path.GetTempPath(), DataSet.backup, false, "", "http");
            RequestConfig.Host = args[0].Replace("http://", "").TrimEnd('/');
            client.username = "example-user";
            client.deviceId = "example-device";
            // Signs in first; getAccountDetails then gives the numeric user id the client keeps.
            client.getAuthToken("example app secret", 1);
            client.userId = client.getAccountDetails().user_id;
            Console.WriteLine("signed in as user " + client.userId + ", device root " + client.rootResourceId);

            string file = Path.GetFullPath(args[1]);
            // Hashes and length are computed locally before the upload, which sends them with the
            // file.
            GenerateSigResult local = RDiffPipe.generateSignature(file, true, true);
            FileStoreResponseItem stored = client.uploadFile(file, client.rootResourceId, local.sigHash, local.fileHash, local.fileLength);
            Console.WriteLine("uploaded " + Path.GetFileName(file) + " as " + stored.resource_id + " (code " + stored.error.code + ")");

            Console.WriteLine("files in the device root:");
            foreach (FileDetail f in client.getFileList(client.rootResourceId))
            {
                Console.WriteLine("  " + f.resource_id + "  " + f.name + "  " + f.size + " bytes  " + f.checksum);
            }

            string copy = Path.Combine(Path.GetTempPath(), "evvelio-example-" + Path.GetFileName(file));
            // Handing over the local MD5 makes ok report whether the round trip kept the bytes.
            bool ok = client.downloadResource(stored.resource_id, copy, local.fileHash);
            Console.WriteLine("downloaded to " + copy + (ok ? " (checksum matches)" : " (CHECKSUM DIFFERS)"));
            Console.WriteLine("local checksum:      " + local.fileHash);
            // Recomputed from the copy itself, apart from downloadResource's own check.
            Console.WriteLine("downloaded checksum: " + FileManager.getMD5FromByteArray(File.ReadAllBytes(copy)));
            // 0 when the checksums match, 2 when they differ; bad usage already returned 1.
            return ok ? 0 : 2;
        }
    }
}
