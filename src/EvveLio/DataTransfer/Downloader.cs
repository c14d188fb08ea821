using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace EvveLio.DataTransfer
{
    public class Downloader
    {
        // Raised from the WebClients of downloadFileAsync, with this downloader as sender.
        public event DownloadProgressChangedEventHandler progressChanged;
        public event AsyncCompletedEventHandler downloadComplete;

        // Background downloads still running, one WebClient each, so cancelDownloads reaches them all.
        readonly List<WebClient> running = new List<WebClient>();

        /// <summary>
        /// Downloads url to destination; true only when the file's MD5 is checksum.
        /// </summary>
        public bool downloadFile(string url, string destination, string checksum)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, destination);
            }
            return fileMD5(destination) == checksum;
        }

        /// <summary>
        /// Downloads the delta at url, patches filePath with it and replaces filePath only when the
        /// patched file's MD5 is newChecksum. Returns whether filePath was replaced.
        /// </summary>
        public bool downloadAndPatch(string url, string checksum, byte[] sig, string filePath, string newChecksum)
        {
            string deltaPath = Path.GetTempFileName();
            string patchedPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, deltaPath);
                }
                PatchFileResult result = RDiffPipe.patchFile(filePath, deltaPath, patchedPath);
                if (result.fileHash != newChecksum)
                {
                    return false;
                }
                File.Copy(patchedPath, filePath, true);
                return true;
            }
            finally
            {
                File.Delete(deltaPath);
                File.Delete(patchedPath);
            }
        }

        /// <summary>
        /// Starts downloading url to destination in the background; true when it started.
        /// </summary>
        public bool downloadFileAsync(string url, string destination, object userState)
        {
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (sender, e) => progressChanged?.Invoke(this, e);
            client.DownloadFileCompleted += (sender, e) =>
            {
                lock (running)
                {
                    running.Remove(client);
                }
                client.Dispose();
                downloadComplete?.Invoke(this, e);
            };
            try
            {
                lock (running)
                {
                    running.Add(client);
                }
                client.DownloadFileAsync(new Uri(url), destination, userState);
                return true;
            }
            catch (Exception e)
            {
                lock (running)
                {
                    running.Remove(client);
                }
                client.Dispose();
                return false;
            }
        }

        public void cancelDownloads()
        {
            WebClient[] clients;
            lock (running)
            {
                clients = running.ToArray();
            }
            // Each cancelled download still raises downloadComplete, with Cancelled set.
            foreach (WebClient client in clients)
            {
                client.CancelAsync();
            }
        }

        static string fileMD5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
