/*
 * Builds rsync-style signatures, deltas and patched files by pushing bytes through trees of
 * receivers run by a ReceiverTreeProcessor. The signature path lets the processor read the input
 * and fan it out. The delta and patch paths use passive mode, where the SharpRSync DeltaFile
 * writes into a stream the tree supplies. Path overloads open FileStreams and pass them to the
 * stream overloads, which dispose the streams in finally when their auto-dispose flag is true.
 * Each result holds the hashes and lengths its receivers gathered, plus the processor's
 * processTime.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Security.Cryptography;
using Duplicati.Library.SharpRSync;
using Duplicati.Library.SharpRSync.Streaming;
using VSS;

namespace EvveLio
{
    public static class RDiffPipe
    {
        /// <summary>
        /// The new FileStream is closed by the stream overload, whose autoDisposeInputStream
        /// defaults to true.
        /// </summary>
        public static GenerateSigResult generateSignature(string file, bool fileChecksum, bool sigChecksum, string outToFile="")
        {
            return generateSignature(new FileStream(file, FileMode.Open, FileAccess.Read), fileChecksum, sigChecksum, outToFile);
        }

        /// <summary>
        /// The response body is signed in one pass as it downloads, and redirectInputToFile can
        /// save the same bytes to disk; the inner call is passed true, so it disposes the response
        /// stream.
        /// </summary>
        public static GenerateSigResult downloadFileWithSignature(string url, bool fileChecksum, bool sigChecksum, string sigOutToFile = "", string redirectInputToFile = "")
        {
            var req = RequestFactory.create(url);

            using (var resp = req.GetResponse())
            {
                return generateSignature(resp.GetResponseStream(), fileChecksum, sigChecksum, sigOutToFile, true, redirectInputToFile);
            }
        }

        /// <param name="inputStream">The input stream to create signature for.</param>
        /// <param name="fileChecksum">Generate file checksum for inputStream.</param>
        /// <param name="sigChecksum">Generate file checksum for generated signature</param>
        /// <param name="sigOutToFile">The file to store the signature to instead of a stream</param>
        public static GenerateSigResult generateSignature(Stream inputStream, bool fileChecksum, bool sigChecksum,
            string sigOutToFile = "", bool autoDisposeInputStream = true, string redirectInputToFile = "", Stream customSigOutputStream = null)
        {

            const bool verboseLog = false;

            try
            {
                // The processor reads inputStream itself and hands the data to each receiver added
                // to it.
                using (var executor = new ReceiverTreeProcessor(inputStream))
                {
                    HashReceiver mSigHash = null;
                    HashReceiver mFileHash = null;

                    // Input reaches the signature generator only through the chunk-enforcing
                    // receiver, and receivers added to inputSignature get the generated signature
                    // bytes, so sigHash covers the signature, not the file.
                    var inputSignature = new SigGeneratorReceiver(verboseLog);
                    var fileChunks = new ChunkEnforcingReceiver(verboseLog, inputSignature);

                    if (sigChecksum)
                    {
                        mSigHash = new HashReceiver(verboseLog);
                        inputSignature.addReceiver(mSigHash);
                    }

                    if (!String.IsNullOrEmpty(sigOutToFile))
                    {
                        inputSignature.addReceiver(new FileStreamReceiver(sigOutToFile));
                    }

                    if (customSigOutputStream != null)
                    {
                        inputSignature.addReceiver(new StreamWriteReceiver(customSigOutputStream));
                    }

                    executor.addReceiver(fileChunks);

                    // The file hash and the redirect copy hang directly off the processor, so they
                    // see the raw input beside the chunk branch.
                    if (fileChecksum)
                    {
                        mFileHash = new HashReceiver(verboseLog);
                        executor.addReceiver(mFileHash);
                    }

                    if (!String.IsNullOrEmpty(redirectInputToFile))
                    {
                        executor.addReceiver(new FileStreamReceiver(redirectInputToFile));
                    }

                    // All branches are attached before this call, which performs the read.
                    executor.executeProcessTree();

                    // When a checksum flag is false, its hash is an empty string and its length 0.
                    return new GenerateSigResult
                    {
                        fileHash = mFileHash != null ? mFileHash.hash : "",
                        fileLength = mFileHash != null ? mFileHash.Length : 0,
                        sigHash = mSigHash != null ? mSigHash.hash : "",
                        sigLength = mSigHash != null ? mSigHash.Length : 0,
                        success = true,
                        executionTime = executor.processTime
                    };
                }
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure; passing false leaves closing the stream to the
                // caller.
                if (autoDisposeInputStream)
                {
                    inputStream.Dispose();
                }
            }
        }



        public static GenerateDeltaResult generateDelta(string signatureFile, string file, string outToFile = "")
        {
            // The using closes the signature file when the target file cannot be opened.
            using (var signatureStream = new FileStream(signatureFile, FileMode.Open, FileAccess.Read))
            {
                // The inner overload's autoDisposeStreams default also closes both streams inside
                // the call.
                return generateDelta(signatureStream, new FileStream(file, FileMode.Open, FileAccess.Read), outToFile);
            }
        }

        /// <summary>
        /// Reads the file through the accessor and writes the delta to a new temporary file, whose
        /// path goes to deltaPath.
        /// </summary>
        public static GenerateDeltaResult generateDelta(byte[] oldSignature, string filePath, out string deltaPath, IFileAccessor fileAccessor)
        {
            // GetTempFileName creates the file on disk and nothing here deletes it, so it remains
            // at deltaPath after return.
            deltaPath = Path.GetTempFileName();
            return generateDelta(new MemoryStream(oldSignature), fileAccessor.getFileStream(filePath), deltaPath);
        }

        public static GenerateDeltaResult generateDelta(Stream signatureStream, Stream fileStream, string outToFile = "", bool autoDisposeStreams=true)
        {
            const bool verboseLog = false;

            try
            {
                // No input stream is given; the tree is fed through the stream returned by
                // prepareForPassiveExecute.
                using (var receiverTree = new ReceiverTreeProcessor())
                {
                    // mDeltaFile hashes the delta bytes, while mDeltaSigFile hashes a signature
                    // that the chunk branch computes over the delta itself.
                    var mDeltaFile = new HashReceiver(verboseLog);
                    var mDeltaSigFile = new HashReceiver(verboseLog);

                    var deltaReaderReceiverTree = new ChunkEnforcingReceiver(verboseLog, new SigGeneratorReceiver(verboseLog, mDeltaSigFile));
                    receiverTree.addReceiver(deltaReaderReceiverTree);

                    // With an output path, the delta hash is taken behind the file writer; without
                    // one, the delta is hashed and measured but not stored.
                    if (!String.IsNullOrEmpty(outToFile))
                    {
                        receiverTree.addReceiver(new FileStreamReceiver(outToFile, false, mDeltaFile));
                    }
                    else
                    {
                        receiverTree.addReceiver(mDeltaFile);
                    }

                    var deltaWriteStream = receiverTree.prepareForPassiveExecute();

                    // ChecksumFileReader reads the old signature, and GenerateDeltaFile compares
                    // fileStream with it, writing the delta into the tree.
                    var deltaFileGenerator = new DeltaFile(new ChecksumFileReader(signatureStream));
                    deltaFileGenerator.GenerateDeltaFile(fileStream, deltaWriteStream);

                    // Comes after the whole delta has been written and before the hashes are read
                    // for the result.
                    receiverTree.endPassiveExecution();

                    return new GenerateDeltaResult
                    {
                        deltaHash = mDeltaFile.hash,
                        deltaLength = mDeltaFile.Length,
                        deltaSighash = mDeltaSigFile.hash,
                        success = true,
                        executionTime = receiverTree.processTime
                    };
                }
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                // Closes both the signature and target streams whether generation succeeded or
                // threw.
                if (autoDisposeStreams)
                {
                    signatureStream.Dispose();
                    fileStream.Dispose();
                }
            }

        }

        public static PatchFileResult patchFile(string baseFile, string deltaFile, string outToFile = "",
             bool createSig = false, string sigOutToFile = "")
        {
            // The using closes the base file when the delta file cannot be opened.
            using (var baseStream = new FileStream(baseFile, FileMode.Open, FileAccess.Read))
            {
                return patchFile(baseStream, new FileStream(deltaFile, FileMode.Open, FileAccess.Read),
                    null, outToFile, true, createSig, sigOutToFile);
            }
        }

        /// <summary>
        /// Same as the previous overload, but the patched output also flows into
        /// readableOutputStream, which is added to the tree as a receiver.
        /// </summary>
        public static PatchFileResult patchFile(string baseFile, string deltaFile, StreamFlowInverter readableOutputStream, string outToFile = "",
     bool createSig = false, string sigOutToFile = "")
        {
            using (var baseStream = new FileStream(baseFile, FileMode.Open, FileAccess.Read))
            {
                return patchFile(baseStream, new FileStream(deltaFile, FileMode.Open, FileAccess.Read),
                    readableOutputStream, outToFile, true, createSig, sigOutToFile);
            }
        }

        public static PatchFileResult patchFile(Stream baseInput, Stream deltaInput,
            StreamFlowInverter outputStream = null, string outToFile = "", bool autoDisposeStream = true, bool createSig = false, string sigOutToFile = "")
        {
            const bool verboseLog = false;

            try
            {
                using (var receiverTree = new ReceiverTreeProcessor())
                {
                    // fileHash always sees the patched output; fileSigHash is attached only when
                    // createSig is true, yet its hash and length go into the result either way.
                    var fileHash = new HashReceiver(verboseLog);
                    var fileSigHash = new HashReceiver(verboseLog);

                    receiverTree.addReceiver(fileHash);

                    if (!String.IsNullOrEmpty(outToFile))
                    {
                        receiverTree.addReceiver(new FileStreamReceiver(outToFile, false));
                    }

                    if (outputStream != null)
                    {
                        receiverTree.addReceiver(outputStream);
                    }

                    if (createSig)
                    {
                        // The signature branch chunks the patched output, signs it, hashes the
                        // signature and, when sigOutToFile is set, writes the signature to that
                        // file.
                        var fileChunks = new ChunkEnforcingReceiver(verboseLog);
                        var patchedFileSignature = new SigGeneratorReceiver(verboseLog, fileSigHash);

                        fileChunks.addReceiver(patchedFileSignature);

                        if (!String.IsNullOrEmpty(sigOutToFile))
                        {
                            patchedFileSignature.addReceiver(new FileStreamReceiver(sigOutToFile));
                        }

                        receiverTree.addReceiver(fileChunks);
                    }

                    var patchOutputStream = receiverTree.prepareForPassiveExecute();

                    // DeltaFile reads instructions from deltaInput and copies matching data from
                    // baseInput, writing the rebuilt file into the tree.
                    var patcher = new DeltaFile(deltaInput);
                    patcher.PatchFile(baseInput, patchOutputStream);

                    receiverTree.endPassiveExecution();

                    return new PatchFileResult
                    {
                        fileHash = fileHash.hash,
                        fileLength = fileHash.Length,
                        fileSighash = fileSigHash.hash,
                        fileSigLength = fileSigHash.Length,
                        success = true,
                        executionTime = receiverTree.processTime
                    };
                }
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                // Closes both inputs in every outcome unless the caller passed false.
                if (autoDisposeStream)
                {
                    baseInput.Dispose();
                    deltaInput.Dispose();
                }
            }
        }
    }
}
