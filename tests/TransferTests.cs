using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using EvveLio.DataTransfer;
using EvveLio.Request.RequestObjects;
using EvveLio.Request.RequestObjects.File;
using Xunit;

namespace EvveLio.Tests
{
    public class TransferTests
    {
        // a local file as a caller knows it: checksum, signature, signature hash and size
        class Local { public string path, sum, sigHash; public byte[] sig; public long size; }

        static string text(int seed, int changedLine = -1)
        {
            return string.Join("\n", Enumerable.Range(0, 800).Select(i => (i == changedLine ? "changed " : "") + "line " + i + " of " + seed));
        }

        // the file is written in a folder of its own, so names repeat only where a test asks
        static Local local(string content, string name = "a.txt")
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), content);
            var sig = new MemoryStream();
            // The signature goes into a MemoryStream, so its bytes can later be passed as the old
            // signature of a delta or a patch.
            GenerateSigResult r = RDiffPipe.generateSignature(File.OpenRead(Path.Combine(dir, name)), true, true, "", true, "", sig);
            return new Local { path = Path.Combine(dir, name), sum = r.fileHash, sigHash = r.sigHash, size = r.fileLength, sig = sig.ToArray() };
        }

        static FileStoreResponseItem upload(Client c, Local f)
        {
            // Every upload goes under the user's root folder, so a second file with the same name
            // meets a taken name.
            return c.uploadFile(f.path, c.rootResourceId, f.sigHash, f.sum, f.size);
        }

        static string download(Client c, string id, string checksum)
        {
            string to = Path.GetTempFileName();
            Assert.True(c.downloadResource(id, to, checksum));
            return File.ReadAllText(to);
        }

        /// <summary>
        /// The MD5 is passed apart from the file so a test can send a wrong one and see the upload
        /// refused.
        /// </summary>
        static void put(Local f, GoogleSignedUpload signed, string md5)
        {
            using (Stream s = File.OpenRead(f.path)) GoogleUploader.upload(s, signed, f.size, md5, null, null);
        }

        /// <summary>
        /// A checksum no test uploads, used where the server must not find the data.
        /// </summary>
        const string unknownSum = "0123456789abcdef0123456789abcdef";

        [Fact]
        public void uploadFileStoresNewDataLinksHeldDataAndVersionsATakenName()
        {
            Client c = TestServer.signedIn("transfer-upload");
            Local a = local(text(1));
            FileStoreResponseItem first = upload(c, a);
            Assert.Equal(200, first.error.code);
            Assert.Equal(text(1), download(c, first.resource_id, a.sum));

            // data the server holds: nothing is uploaded (these bytes would be refused under that
            // checksum) and the new file links to the held data
            Local other = local("other bytes", "b.txt");
            // other's bytes are sent under a's checksum, signature hash and size, so this succeeds
            // only if the server links the held data.
            FileStoreResponseItem linked = c.uploadFile(other.path, c.rootResourceId, a.sigHash, a.sum, a.size);
            Assert.Equal(200, linked.error.code);
            Assert.NotEqual(first.resource_id, linked.resource_id);
            Assert.Equal(text(1), download(c, linked.resource_id, a.sum));

            // a taken name: the 412 becomes a version of that file
            Local changed = local(text(2));
            FileStoreResponseItem version = upload(c, changed);
            Assert.Equal(200, version.error.code);
            Assert.Equal(first.resource_id, version.resource_id);
            Assert.Equal(text(2), download(c, first.resource_id, changed.sum));
        }

        [Fact]
        public void storeByPathMakesTheMissingFolders()
        {
            Client c = TestServer.signedIn("transfer-bypath");
            Local a = local(text(3));
            upload(c, a);
            // Both items name a's already held data; one path uses forward slashes and the other a
            // backslash, and the assertions show both separators split into new folders.
            var items = new List<FileStoreByPathItem>
            {
                new FileStoreByPathItem("p0", "r.txt", a.size, a.sum, a.sigHash, "", "docs/2024/r.txt"),
                new FileStoreByPathItem("p1", "s.txt", a.size, a.sum, a.sigHash, "", "docs\\s.txt")
            };
            List<FileStoreResponseItem> stored = new FileStoreByPathRequest(items, DataSet.backup).execute(c.accessToken, c.tokenSecret, c.userId).result.files;
            // Single also checks that both paths share exactly one top-level folder.
            FolderDetail docs = c.getFolderList(c.rootResourceId).Single();
            Assert.Equal("docs", docs.folder_name);
            FolderDetail year = c.getFolderList(docs.resource_id).Single();
            Assert.Equal("2024", year.folder_name);
            Assert.Equal(stored[0].resource_id, c.getFileList(year.resource_id).Single().resource_id);
            Assert.Equal(stored[1].resource_id, c.getFileList(docs.resource_id).Single().resource_id);
        }

        [Fact]
        public void aVersionIsUploadedWholeOrStepByStep()
        {
            Client c = TestServer.signedIn("transfer-version");
            Local a = local(text(4)), b = local(text(5)), d = local(text(6));
            string id = upload(c, a).resource_id;
            Assert.Equal(200, c.uploadFileVersion(b.path, id, b.sum, b.sigHash, b.size).error.code);
            Assert.Equal(text(5), download(c, id, b.sum));

            // the steps one by one: a wrong MD5 is refused, and so is a completion of the wrong size
            string key = d.sum + "." + d.sigHash;
            // found is false for data not yet stored, and the result carries the signed upload
            // target used by put.
            FileDataCheckResponseItem check = c.fileDataCheck(new List<string> { key }).check_results[0];
            Assert.False(check.found);
            // Putting d's bytes under b's MD5 makes the upload target reject them, which surfaces
            // as a WebException.
            Assert.Throws<WebException>(() => put(d, check.signed, b.sum));
            put(d, check.signed, d.sum);
            var completions = new List<UploadCompleteGoogleRequestItem>
            {
                new UploadCompleteGoogleRequestItem(key, check.signed.bucket, d.size + 1, d.sum, false, check.signed.key),
                new UploadCompleteGoogleRequestItem(key, check.signed.bucket, d.size, d.sum, false, check.signed.key)
            };
            // Completions are answered per item in order: the one claiming one byte more than was
            // put fails, and the exact size succeeds.
            Assert.Equal(new[] { OperationResult.fail, OperationResult.success }, c.completeUploads(completions).upload_results.Select(r => r.operation_result).ToArray());
            Assert.True(c.fileDataCheck(new List<string> { key }).check_results[0].found);
            // With the data present, commitFileStore creates the file record that points at it.
            FileStoreResponseItem stored = c.commitFileStore(new List<FileStoreItem> { new FileStoreItem("s0", "d.txt", c.rootResourceId, d.size, d.sum, d.sigHash, "backup", d.path) }).files[0];
            Assert.Equal(text(6), download(c, stored.resource_id, d.sum));

            // Builds a version request for a file id and checksum with d's size and signature
            // hash; the other fields stay empty or null.
            Func<string, string, FileStoreVersionRequestItem> version = (file, sum) => new FileStoreVersionRequestItem("v", file, false, null, null, null, null, d.size, sum, d.sigHash, null, check.signed.bucket);
            var versions = c.storeFileVersion(new List<FileStoreVersionRequestItem> { version(id, d.sum), version("no-such-file", d.sum), version(id, unknownSum) }).files;
            // A version of an unknown file and a version naming data the server lacks are both
            // answered 404.
            Assert.Equal(new[] { 200, 404, 404 }, versions.Select(v => v.error.code));
            // The two refused items leave the version stored by the first item in place.
            Assert.Equal(text(6), download(c, id, d.sum));
        }

        [Fact]
        public void aQueuedVersionIsValidOnlyWhenItsDataIsThere()
        {
            Client c = TestServer.signedIn("transfer-queue");
            Local a = local(text(7)), b = local(text(8));
            string id = upload(c, a).resource_id;
            // b's data is put in advance, so only the first queued version has its data on the
            // server.
            put(b, c.fileDataCheck(new List<string> { b.sum + "." + b.sigHash }).check_results[0].signed, b.sum);
            var queued = c.queueFileVersion(new List<FileQueueVersionRequestItem>
            {
                new FileQueueVersionRequestItem { ikey = "q0", resource_id = id, size = b.size, checksum = b.sum, sighash = b.sigHash },
                new FileQueueVersionRequestItem { ikey = "q1", resource_id = id, size = 5, checksum = unknownSum, sighash = b.sigHash }
            }).files;
            // Both queued items come back with their ikeys in request order, even the one whose
            // data is missing.
            Assert.Equal(new[] { "q0", "q1" }, queued.Select(q => q.ikey));
            var valid = c.validateQueuedVersion(new List<FileValidateVersionRequestItem>
            {
                new FileValidateVersionRequestItem { resource_id = id, checksum = b.sum },
                new FileValidateVersionRequestItem { resource_id = id, checksum = unknownSum }
            }).files;
            // Validation is true only for the checksum whose data was put; the download then shows
            // b's content.
            Assert.Equal(new[] { true, false }, valid.Select(v => v.valid));
            Assert.Equal(text(8), download(c, id, b.sum));
        }

        [Fact]
        public void aDeltaVersionIsRebuiltOnTheServer()
        {
            Client c = TestServer.signedIn("transfer-delta");
            Local a = local(text(9)), b = local(text(9, 400));
            string id = upload(c, a).resource_id;
            Assert.Equal(200, c.uploadDelta(b.path, id, a.sig, a.sum, b.sum, b.sigHash, b.size).error.code);
            Assert.Equal(text(9, 400), download(c, id, b.sum));
            // a base the server does not hold
            Assert.Equal(404, c.uploadDelta(b.path, id, a.sig, unknownSum, b.sum, b.sigHash, b.size).error.code);

            // an empty signature throws before any request: this client is not even signed in
            var e = Assert.Throws<Exception>(() => new Client("", "app", Path.GetTempPath(), false, "http").uploadDelta(b.path, id, new byte[0], a.sum, b.sum, b.sigHash, b.size));
            Assert.Equal("old signature cannot be zero length", e.Message);
        }

        [Fact]
        public void aResumableUploadUrlTakesTheData()
        {
            Client c = TestServer.signedIn("transfer-resumable");
            Local a = local(text(10));
            string key = a.sum + "." + a.sigHash;
            ResumableUploadUrl url = c.initiateResumableUpload(key);
            Assert.Equal(key, url.datakey);
            // Only the URL is set, so put sends the data straight to the resumable URL.
            put(a, new GoogleSignedUpload { url = url.url }, a.sum);
            // The completion names neither bucket nor object key, only the data key, size and
            // checksum, and is still accepted.
            var done = c.completeUploads(new List<UploadCompleteGoogleRequestItem> { new UploadCompleteGoogleRequestItem(key, "", a.size, a.sum, false, "") });
            Assert.Equal(OperationResult.success, done.upload_results[0].operation_result);
            Assert.True(c.fileDataCheck(new List<string> { key }).check_results[0].found);
        }

        [Fact]
        public void aDownloadIsCheckedAgainstItsChecksum()
        {
            Client c = TestServer.signedIn("transfer-download");
            Local a = local(text(11));
            string id = upload(c, a).resource_id, to = Path.GetTempFileName();
            Assert.True(c.downloadResource(id, to, a.sum));
            Assert.Equal(text(11), File.ReadAllText(to));
            // The same download under a checksum the data lacks returns false.
            Assert.False(c.downloadResource(id, to, unknownSum));
        }

        [Fact]
        public void aStandInLinkIsDownloadedWithItsSignature()
        {
            Client c = TestServer.signedIn("transfer-signature");
            Local a = local(text(12));
            var req = new FileDownloadRequest { resource_ids = new List<string> { upload(c, a).resource_id } };
            // The link comes from a raw download request, so downloadFileWithSignature fetches it
            // itself.
            string link = req.execute(c.accessToken, c.tokenSecret, c.userId).result.download_links[0].link;
            string sigFile = Path.GetTempFileName(), copy = Path.GetTempFileName();
            // Building the signature while downloading must give the same file hash, signature
            // hash and signature bytes that local built from the file on disk.
            GenerateSigResult r = RDiffPipe.downloadFileWithSignature(link, true, true, sigFile, copy);
            Assert.Equal(a.sum, r.fileHash);
            Assert.Equal(a.sigHash, r.sigHash);
            Assert.Equal(a.sig, File.ReadAllBytes(sigFile));
            Assert.Equal(text(12), File.ReadAllText(copy));
        }

        [Fact]
        public void aBackgroundDownloadRaisesItsEventsFromTheClient()
        {
            Client c = TestServer.signedIn("transfer-async");
            Local a = local(text(13));
            string id = upload(c, a).resource_id, to = Path.GetTempFileName();
            var progressSenders = new List<object>();
            object completedSender = null;
            AsyncCompletedEventArgs completed = null;
            var done = new ManualResetEventSlim();
            // The progress list is locked because progress events arrive on pool threads.
            c.progressChanged += (s, e) => { lock (progressSenders) progressSenders.Add(s); };
            c.downloadComplete += (s, e) => { completedSender = s; completed = e; done.Set(); };
            // The completion handler sets done, which the test waits on before checking the
            // recorded arguments.
            Assert.True(c.downloadResourceAsync(id, to, "state", false));
            Assert.True(done.Wait(10000));
            Assert.Null(completed.Error);
            Assert.Equal("state", completed.UserState);
            Assert.Same(c, completedSender);
            // progress events are posted to the thread pool and may come after the completion
            SpinWait.SpinUntil(() => { lock (progressSenders) return progressSenders.Count > 0; }, 5000);
            lock (progressSenders)
            {
                Assert.NotEmpty(progressSenders);
                Assert.All(progressSenders, s => Assert.Same(c, s));
            }
            Assert.Equal(text(13), File.ReadAllText(to));

            // a large download cancelled at once completes as cancelled
            Local big = local(new string('z', 20000000));
            string bigId = upload(c, big).resource_id;
            done.Reset();
            Assert.True(c.downloadResourceAsync(bigId, to, "big", false));
            c.tryCancelAsyncDownload();
            Assert.True(done.Wait(10000));
            Assert.True(completed.Cancelled);
        }

        [Fact]
        public void patchFileBringsALocalCopyUpToDate()
        {
            Client c = TestServer.signedIn("transfer-patch");
            Local a = local(text(14)), b = local(text(14, 100));
            string id = upload(c, a).resource_id;
            c.uploadFileVersion(b.path, id, b.sum, b.sigHash, b.size);
            // patchFile gets a's signature, signature hash and checksum as the local copy's state
            // and b's checksum as the target, and rewrites a.path with the server's newer version.
            Assert.True(c.patchFile(id, a.path, a.sigHash, a.sig, a.sum, b.sum));
            Assert.Equal(text(14, 100), File.ReadAllText(a.path));
        }
    }
}
