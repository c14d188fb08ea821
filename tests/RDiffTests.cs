/*
 * Round-trips data through RDiffPipe's signature, delta and patch steps, checking each reported
 * MD5 and length against the bytes on disk. It then reads a file through the VSS accessors while a
 * snapshot is or is not usable; temp writes bytes to a fresh temp file for these calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Duplicati.Library.SharpRSync.Streaming;
using EvveLio.Request.RequestObjects;
using EvveLio.Utilities;
using VSS;
using Xunit;

namespace EvveLio.Tests
{
    public class RDiffTests
    {
        static string temp(byte[] data)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void signatureDeltaAndPatchRebuildAChangedFile()
        {
            // A fixed seed keeps the 300000 random bytes the same on every run, so the delta size
            // bound is repeatable.
            var rnd = new Random(7);
            byte[] oldData = new byte[300000];
            rnd.NextBytes(oldData);
            // The new data keeps bytes 0..99999, inserts 3 bytes, drops 100000..149999 and keeps
            // the rest: 100000 + 3 + 150000 = 250003 bytes.
            byte[] newData = oldData.Take(100000).Concat(new byte[] { 1, 2, 3 }).Concat(oldData.Skip(150000)).ToArray();
            string oldFile = temp(oldData), newFile = temp(newData), sigFile = Path.GetTempFileName(), patched = Path.GetTempFileName();

            GenerateSigResult sig = RDiffPipe.generateSignature(oldFile, true, true, sigFile);
            Assert.Equal(FileManager.getMD5FromByteArray(oldData), sig.fileHash);
            Assert.Equal(FileManager.getMD5FromByteArray(File.ReadAllBytes(sigFile)), sig.sigHash);

            // the delta of the new file is made through the file accessor, as uploadDelta does
            string deltaFile;
            GenerateDeltaResult delta = RDiffPipe.generateDelta(File.ReadAllBytes(sigFile), newFile, out deltaFile, FileAccessorFactory.getFileAccessor(DataSet.backup));
            // Nearly all of the 250003 bytes match blocks of the old file, so the delta must stay
            // far below the new file's size.
            Assert.True(delta.deltaLength < 60000);
            Assert.Equal(FileManager.getMD5FromByteArray(File.ReadAllBytes(deltaFile)), delta.deltaHash);

            PatchFileResult result = RDiffPipe.patchFile(oldFile, deltaFile, patched);
            Assert.Equal(FileManager.getMD5FromByteArray(newData), result.fileHash);
            Assert.Equal(newData, File.ReadAllBytes(patched));

            // patched into a stream that another thread reads
            using (var inverter = new StreamFlowInverter())
            {
                // The reader starts before patching, so the bytes patchFile writes into the
                // inverter are consumed on another thread; Result then waits for the whole copy.
                var reader = Task.Run(() => { var ms = new MemoryStream(); inverter.CopyTo(ms); return ms.ToArray(); });
                RDiffPipe.patchFile(oldFile, deltaFile, inverter);
                Assert.Equal(newData, reader.Result);
            }

            // an unchanged file: the delta holds no literal data
            string unchangedDelta = Path.GetTempFileName();
            GenerateDeltaResult same = RDiffPipe.generateDelta(sigFile, oldFile, unchangedDelta);
            Assert.True(same.deltaLength < 100);
        }

        [Fact]
        public void vssAccessorReadsTheLiveFile()
        {
            string path = temp(new byte[] { 5, 6, 7 });
            VSSFileAccessor.startSnapshot(new System.Collections.Generic.List<string> { Path.GetPathRoot(path) });
            // Starting the snapshot does not by itself allow copying, so getFilePath is expected
            // to give the path back unchanged.
            Assert.False(VSSFileAccessor.vss.okToCopy);
            Assert.Equal(path, VSSFileAccessor.getFilePath(path));
            // The writer keeps the file open for writing during the read, and the accessor must
            // still read its first byte.
            using (var writer = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            using (Stream s = ((IFileAccessor)new VSSFileAccessor()).getFileStream(path))
            {
                Assert.Equal(5, s.ReadByte());
            }
            // a snapshot that covers none of the file's roots: the live file too
            var vss = new MyVSS();
            // This snapshot root differs from the temp file's root, so even with okToCopy set the
            // stream comes from the live file.
            vss.startVss(new System.Collections.Generic.List<string> { "Z:\\" });
            vss.okToCopy = true;
            using (Stream s = vss.getFileStream(path))
            {
                Assert.Equal(5, s.ReadByte());
            }
        }
    }
}
