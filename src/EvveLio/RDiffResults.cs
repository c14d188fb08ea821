/*
 * Result holders for the three RDiffPipe operations: signature, delta and patch. Each carries the
 * hashes and lengths produced, a success flag and the elapsed time. Downloader.downloadAndPatch
 * compares PatchFileResult.fileHash with the expected checksum, and Program uploads
 * GenerateSigResult's sigHash, fileHash and fileLength.
 */
using System;

namespace EvveLio
{
    // Outcomes of the RDiffPipe operations; hashes are lower-case hex MD5, "" when not asked for.
    public class GenerateSigResult
    {
        public string fileHash { get; set; }
        public long fileLength { get; set; }
        public string sigHash { get; set; }
        public long sigLength { get; set; }
        public bool success { get; set; }
        public TimeSpan executionTime { get; set; }
    }

    public class GenerateDeltaResult
    {
        public string deltaHash { get; set; }
        public long deltaLength { get; set; }
        public string deltaSighash { get; set; }
        public bool success { get; set; }
        public TimeSpan executionTime { get; set; }
    }

    public class PatchFileResult
    {
        public string fileHash { get; set; }
        public long fileLength { get; set; }
        public string fileSighash { get; set; }
        public long fileSigLength { get; set; }
        public bool success { get; set; }
        public TimeSpan executionTime { get; set; }
    }
}
