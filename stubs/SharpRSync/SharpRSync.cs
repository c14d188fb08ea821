// Stands in for Duplicati.Library.SharpRSync (+ .Streaming), which no registry serves; written from
// the calls that EvveLio's RDiffPipe makes. Its signature and delta formats are its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Duplicati.Library.SharpRSync
{
    // Signature: "ESG1", int block size, then per block: uint weak checksum, 16-byte MD5.
    // Delta: "EDL1", then commands: 1 copy (long offset, long length), 2 literal (int length, bytes), 0 end.
    internal static class RSyncFormat
    {
        public const int BlockSize = 2048;
        public static readonly byte[] SigMagic = Encoding.ASCII.GetBytes("ESG1");
        public static readonly byte[] DeltaMagic = Encoding.ASCII.GetBytes("EDL1");

        // rsync's rolling checksum: a = sum of bytes, b = sum of running a; 16 bits each.
        public static uint weak(byte[] buf, int off, int len, out uint a, out uint b)
        {
            a = 0; b = 0;
            for (int i = 0; i < len; i++) { a += buf[off + i]; b += a; }
            a &= 0xFFFF; b &= 0xFFFF;
            return a | (b << 16);
        }

        public static void checkMagic(BinaryReader r, byte[] magic)
        {
            if (!r.ReadBytes(4).SequenceEqual(magic)) throw new InvalidDataException("bad header");
        }
    }

    public class ChecksumFileReader
    {
        internal readonly int blockSize;
        internal readonly HashSet<uint> weak = new HashSet<uint>();
        // Block index by MD5 (base64); the first of equal blocks is kept.
        internal readonly Dictionary<string, int> strong = new Dictionary<string, int>();

        public ChecksumFileReader(Stream signature)
        {
            var r = new BinaryReader(signature);
            RSyncFormat.checkMagic(r, RSyncFormat.SigMagic);
            blockSize = r.ReadInt32();
            var entry = new byte[20];
            for (int i = 0; r.Read(entry, 0, 20) == 20; i++)
            {
                weak.Add(BitConverter.ToUInt32(entry, 0));
                var key = Convert.ToBase64String(entry, 4, 16);
                if (!strong.ContainsKey(key)) strong[key] = i;
            }
        }
    }

    public class DeltaFile
    {
        readonly ChecksumFileReader _sig;
        readonly Stream _delta;

        public DeltaFile(ChecksumFileReader signature) { _sig = signature; }
        public DeltaFile(Stream delta) { _delta = delta; }

        public void GenerateDeltaFile(Stream input, Stream output)
        {
            int bs = _sig.blockSize;
            var w = new BinaryWriter(output, Encoding.UTF8, true);
            w.Write(RSyncFormat.DeltaMagic);
            var md5 = MD5.Create();
            var buf = new byte[bs * 32];
            int pos = 0, end = 0, lit = 0;
            long copyOff = 0, copyLen = 0;
            bool eof = false, have = false;
            uint a = 0, b = 0;

            void flushCopy()
            {
                if (copyLen > 0) { w.Write((byte)1); w.Write(copyOff); w.Write(copyLen); copyLen = 0; }
            }
            void flushLiteral()
            {
                if (pos == lit) return;
                flushCopy();
                w.Write((byte)2); w.Write(pos - lit); w.Write(buf, lit, pos - lit);
                lit = pos;
            }

            while (true)
            {
                // Keep the window and the byte after it in the buffer.
                if (end - pos <= bs && !eof)
                {
                    flushLiteral();
                    Buffer.BlockCopy(buf, pos, buf, 0, end - pos);
                    end -= pos; pos = lit = 0;
                    while (end < buf.Length && !eof)
                    {
                        int n = input.Read(buf, end, buf.Length - end);
                        if (n == 0) eof = true; else end += n;
                    }
                }
                int len = Math.Min(bs, end - pos);
                if (len == 0) break;
                if (!have) { RSyncFormat.weak(buf, pos, len, out a, out b); have = true; }

                if (_sig.weak.Contains(a | (b << 16))
                    && _sig.strong.TryGetValue(Convert.ToBase64String(md5.ComputeHash(buf, pos, len)), out int match))
                {
                    flushLiteral();
                    long off = (long)match * bs;
                    if (copyLen > 0 && copyOff + copyLen == off) copyLen += len;
                    else { flushCopy(); copyOff = off; copyLen = len; }
                    pos += len; lit = pos; have = false;
                    continue;
                }
                // An unmatched short tail goes out as literal data.
                if (len < bs) { pos = end; break; }
                if (pos + bs < end)
                {
                    uint o = buf[pos], n = buf[pos + bs];
                    a = (a - o + n) & 0xFFFF;
                    b = (b - (uint)bs * o + a) & 0xFFFF;
                }
                else have = false;
                pos++;
            }
            flushLiteral();
            flushCopy();
            w.Write((byte)0);
            w.Flush();
        }

        public void PatchFile(Stream baseInput, Stream output)
        {
            var r = new BinaryReader(_delta, Encoding.UTF8, true);
            RSyncFormat.checkMagic(r, RSyncFormat.DeltaMagic);
            var buf = new byte[81920];
            for (byte cmd; (cmd = r.ReadByte()) != 0;)
            {
                if (cmd > 2) throw new InvalidDataException("bad delta command " + cmd);
                var from = cmd == 1 ? baseInput : _delta;
                if (cmd == 1) baseInput.Seek(r.ReadInt64(), SeekOrigin.Begin);
                long len = cmd == 1 ? r.ReadInt64() : r.ReadInt32();
                while (len > 0)
                {
                    int n = from.Read(buf, 0, (int)Math.Min(buf.Length, len));
                    if (n == 0) throw new EndOfStreamException("delta runs past its input");
                    output.Write(buf, 0, n);
                    len -= n;
                }
            }
            output.Flush();
        }
    }
}

namespace Duplicati.Library.SharpRSync.Streaming
{
    // What every node of a receiver tree is: it takes bytes, then is told the flow has ended.
    public interface IStreamReceiver
    {
        void receive(byte[] buffer, int offset, int count);
        void end();
    }

    // A receiver that passes bytes on to receivers of its own. Verbose flags are ignored.
    public abstract class ReceiverNode : IStreamReceiver
    {
        readonly List<IStreamReceiver> _receivers = new List<IStreamReceiver>();
        bool _ended;

        protected ReceiverNode(IStreamReceiver[] receivers) { _receivers.AddRange(receivers); }

        public void addReceiver(IStreamReceiver receiver) => _receivers.Add(receiver);

        protected void pass(byte[] buffer, int offset, int count)
        {
            foreach (var r in _receivers) r.receive(buffer, offset, count);
        }

        public virtual void receive(byte[] buffer, int offset, int count) => pass(buffer, offset, count);

        public virtual void end()
        {
            if (_ended) return;
            _ended = true;
            foreach (var r in _receivers) r.end();
        }
    }

    public abstract class OneWayStream : Stream
    {
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Flush() { }
    }

    public class ReceiverTreeProcessor : ReceiverNode, IDisposable
    {
        readonly Stream _input;
        readonly Stopwatch _watch = new Stopwatch();

        public ReceiverTreeProcessor(Stream input = null) : base(new IStreamReceiver[0]) { _input = input; }

        public TimeSpan processTime => _watch.Elapsed;

        // Reads the whole input through the tree, then ends it.
        public void executeProcessTree()
        {
            _input.CopyTo(prepareForPassiveExecute());
            endPassiveExecution();
        }

        // The returned stream's writes feed the tree until endPassiveExecution.
        public Stream prepareForPassiveExecute()
        {
            _watch.Start();
            return new TreeWriteStream(this);
        }

        public void endPassiveExecution()
        {
            end();
            _watch.Stop();
        }

        // Ends the tree if it was not ended, so files close and readers are released.
        public void Dispose() => endPassiveExecution();

        class TreeWriteStream : OneWayStream
        {
            readonly ReceiverTreeProcessor _tree;
            public TreeWriteStream(ReceiverTreeProcessor tree) { _tree = tree; }
            public override bool CanRead => false;
            public override bool CanWrite => true;
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => _tree.receive(buffer, offset, count);
        }
    }

    public class HashReceiver : IStreamReceiver
    {
        readonly MD5 _md5 = MD5.Create();

        public HashReceiver(bool verbose) { }

        // Lower-case hex MD5 of the bytes, set when the flow ends; "" before.
        public string hash { get; private set; } = "";
        public long Length { get; private set; }

        public void receive(byte[] buffer, int offset, int count)
        {
            _md5.TransformBlock(buffer, offset, count, null, 0);
            Length += count;
        }

        public void end()
        {
            _md5.TransformFinalBlock(new byte[0], 0, 0);
            hash = BitConverter.ToString(_md5.Hash).Replace("-", "").ToLowerInvariant();
        }
    }

    // Cuts the flow into signature blocks; the last, partial block goes on at the end.
    public class ChunkEnforcingReceiver : ReceiverNode
    {
        readonly byte[] _block = new byte[RSyncFormat.BlockSize];
        int _filled;

        public ChunkEnforcingReceiver(bool verbose, params IStreamReceiver[] receivers) : base(receivers) { }

        public override void receive(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = Math.Min(count, _block.Length - _filled);
                Buffer.BlockCopy(buffer, offset, _block, _filled, n);
                _filled += n; offset += n; count -= n;
                if (_filled == _block.Length) { pass(_block, 0, _filled); _filled = 0; }
            }
        }

        public override void end()
        {
            if (_filled > 0) { pass(_block, 0, _filled); _filled = 0; }
            base.end();
        }
    }

    // Takes one block per receive and passes on the signature that ChecksumFileReader reads.
    public class SigGeneratorReceiver : ReceiverNode
    {
        readonly MD5 _md5 = MD5.Create();
        bool _headerSent;

        public SigGeneratorReceiver(bool verbose, params IStreamReceiver[] receivers) : base(receivers) { }

        void sendHeader()
        {
            if (_headerSent) return;
            _headerSent = true;
            var header = RSyncFormat.SigMagic.Concat(BitConverter.GetBytes(RSyncFormat.BlockSize)).ToArray();
            pass(header, 0, header.Length);
        }

        public override void receive(byte[] buffer, int offset, int count)
        {
            sendHeader();
            var entry = BitConverter.GetBytes(RSyncFormat.weak(buffer, offset, count, out _, out _))
                .Concat(_md5.ComputeHash(buffer, offset, count)).ToArray();
            pass(entry, 0, entry.Length);
        }

        public override void end()
        {
            sendHeader();
            base.end();
        }
    }

    public class FileStreamReceiver : ReceiverNode
    {
        readonly FileStream _file;

        public FileStreamReceiver(string path) : this(path, false) { }

        public FileStreamReceiver(string path, bool verbose, params IStreamReceiver[] receivers) : base(receivers)
        {
            _file = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public override void receive(byte[] buffer, int offset, int count)
        {
            _file.Write(buffer, offset, count);
            pass(buffer, offset, count);
        }

        public override void end()
        {
            _file.Dispose();
            base.end();
        }
    }

    public class StreamWriteReceiver : IStreamReceiver
    {
        readonly Stream _stream;
        public StreamWriteReceiver(Stream stream) { _stream = stream; }
        public void receive(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
        public void end() => _stream.Flush();
    }

    // A blocking pipe: the tree writes into it and a consumer on another thread reads it as a
    // stream, which ends when the tree ends. Writers wait while 64 chunks are unread; once the
    // reader closes it, later bytes are dropped and a waiting writer throws.
    public class StreamFlowInverter : OneWayStream, IStreamReceiver
    {
        readonly BlockingCollection<byte[]> _chunks = new BlockingCollection<byte[]>(64);
        byte[] _head = new byte[0];
        int _headOffset;

        public override bool CanRead => true;
        public override bool CanWrite => false;
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public void receive(byte[] buffer, int offset, int count)
        {
            if (count == 0 || _chunks.IsAddingCompleted) return;
            var chunk = new byte[count];
            Buffer.BlockCopy(buffer, offset, chunk, 0, count);
            _chunks.Add(chunk);
        }

        public void end() => _chunks.CompleteAdding();

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_headOffset == _head.Length)
            {
                if (!_chunks.TryTake(out _head, Timeout.Infinite)) { _head = new byte[0]; return 0; }
                _headOffset = 0;
            }
            int n = Math.Min(count, _head.Length - _headOffset);
            Buffer.BlockCopy(_head, _headOffset, buffer, offset, n);
            _headOffset += n;
            return n;
        }

        protected override void Dispose(bool disposing)
        {
            _chunks.CompleteAdding();
            base.Dispose(disposing);
        }
    }
}
