namespace RSyncLib.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography;
    using RSyncLib.Checksums;
    using RSyncLib.Communications;
    using RSyncLib.DataPackages;

    /// <summary>
    /// Reads the block checksums of the receiver's old copy, then sends the source as copied
    /// blocks and written bytes, and ends with the end package.
    /// </summary>
    internal class SenderAsyncWorker : AsyncWorker
    {
        private readonly TraceSource traceSource = new TraceSource(typeof(SenderAsyncWorker).Name);
        private readonly Stream sourceStream;

        /// <summary>
        /// Blocks of the old copy by their weak checksum.
        /// </summary>
        private readonly Dictionary<uint, List<HashData>> blocks = new Dictionary<uint, List<HashData>>();
        private long receivedChecksums;
        private int blockSize;
        private long blockCount;

        /// <summary>
        /// First block of the copy range not sent yet, or -1 when there is none.
        /// </summary>
        private long firstCopyBlock = -1;
        private long lastCopyBlock;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool compressPackages;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] md5;

        public SenderAsyncWorker(Stream sourceStream, PackageOrientedStream communicationStream, AsyncCallback callback, object state)
            : base(communicationStream, callback, state)
        {
            this.sourceStream = sourceStream;
            this.NextPhase = (uint)Phase.Start;
        }

        /// <summary>
        /// Steps of the send protocol.
        /// </summary>
        private enum Phase : uint
        {
            Start,
            ReadBlockSize,
            ReadBlockCount,
            ReadChecksums
        }

        public bool CompressPackages
        {
            get
            {
                return this.compressPackages;
            }

            set
            {
                this.compressPackages = value;
            }
        }

        /// <summary>
        /// Gets the MD5 of the whole source, once the transfer is over.
        /// </summary>
        public byte[] Md5
        {
            get
            {
                return this.md5;
            }
        }

        protected override TraceSource Source
        {
            get
            {
                return this.traceSource;
            }
        }

        protected override void ProcessProtocolInternal(IAsyncResult ar)
        {
            switch ((Phase)this.CurrentPhase)
            {
                case Phase.Start:
                    this.ReadPackage(Phase.ReadBlockSize);
                    break;

                case Phase.ReadBlockSize:
                    this.blockSize = (int)new NumberValuePackage(this.CommunicationStream.EndReadPackage(ar)).Value;
                    this.ReadPackage(Phase.ReadBlockCount);
                    break;

                case Phase.ReadBlockCount:
                    this.blockCount = new NumberValuePackage(this.CommunicationStream.EndReadPackage(ar)).Value;
                    this.ReadChecksumsOrSend();
                    break;

                case Phase.ReadChecksums:
                    foreach (var hashData in new ChecksumsListPackage(this.CommunicationStream.EndReadPackage(ar)).Checksums)
                    {
                        List<HashData> sameWeakHash;
                        if (!this.blocks.TryGetValue(hashData.WeakHash, out sameWeakHash))
                        {
                            sameWeakHash = new List<HashData>();
                            this.blocks.Add(hashData.WeakHash, sameWeakHash);
                        }

                        sameWeakHash.Add(hashData);
                        this.receivedChecksums++;
                    }

                    this.ReadChecksumsOrSend();
                    break;
            }
        }

        /// <summary>
        /// Stages the phase that handles the next package, then starts reading it.
        /// </summary>
        private void ReadPackage(Phase phase)
        {
            this.NextPhase = (uint)phase;
            this.CommunicationStream.BeginReadPackage(this.ProcessProtocol, this);
        }

        private void ReadChecksumsOrSend()
        {
            if (this.receivedChecksums < this.blockCount)
            {
                this.ReadPackage(Phase.ReadChecksums);
            }
            else
            {
                this.SendSource();
                this.CommunicationStream.SendPackage(new RawPackage(PackageTypes.CancelUploadPackage, new byte[0]));
                this.CompleteAction(null);
            }
        }

        /// <summary>
        /// Scans the source once with a window of one block: a window that matches a block of the
        /// old copy is sent as a copy, the bytes between matches as write chunks of at most one
        /// block.
        /// </summary>
        private void SendSource()
        {
            // The window starts at start; the buffer holds read bytes up to end, and is refilled
            // while it holds no more than one block past the window start.
            var buffer = new byte[2 * this.blockSize];
            var start = 0;
            var end = 0;
            var endOfSource = false;
            var hashed = false;
            uint weakHash = 0;
            var written = new MemoryStream();
            using (var wholeSourceHash = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
            using (var strongHash = new StrongHash())
            {
                while (true)
                {
                    if (!endOfSource && end - start <= this.blockSize)
                    {
                        Buffer.BlockCopy(buffer, start, buffer, 0, end - start);
                        end -= start;
                        start = 0;
                        while (!endOfSource && end < buffer.Length)
                        {
                            var bytesRead = this.sourceStream.Read(buffer, end, buffer.Length - end);
                            wholeSourceHash.AppendData(buffer, end, bytesRead);
                            end += bytesRead;
                            endOfSource = bytesRead == 0;
                        }
                    }

                    if (start == end)
                    {
                        break;
                    }

                    HashData match = null;
                    if (this.blocks.Count > 0 && end - start >= this.blockSize)
                    {
                        if (!hashed)
                        {
                            weakHash = WeakHash.ComputeHash(buffer, start, this.blockSize);
                            hashed = true;
                        }

                        match = this.FindBlock(weakHash, strongHash, buffer, start);
                    }

                    if (match != null)
                    {
                        this.SendWritten(written);
                        if (this.firstCopyBlock < 0 || match.BlockIndex != this.lastCopyBlock + 1)
                        {
                            this.SendCopy();
                            this.firstCopyBlock = match.BlockIndex;
                        }

                        this.lastCopyBlock = match.BlockIndex;
                        start += this.blockSize;
                        hashed = false;
                    }
                    else
                    {
                        this.SendCopy();
                        written.WriteByte(buffer[start]);
                        if (written.Length == this.blockSize)
                        {
                            this.SendWritten(written);
                        }

                        if (hashed && start + this.blockSize < end)
                        {
                            weakHash = WeakHash.Roll(weakHash, buffer[start], buffer[start + this.blockSize], this.blockSize);
                        }
                        else
                        {
                            hashed = false;
                        }

                        start++;
                    }
                }

                this.SendCopy();
                this.SendWritten(written);
                this.md5 = wholeSourceHash.GetHashAndReset();
            }
        }

        private HashData FindBlock(uint weakHash, StrongHash strongHash, byte[] buffer, int offset)
        {
            List<HashData> sameWeakHash;
            if (!this.blocks.TryGetValue(weakHash, out sameWeakHash))
            {
                return null;
            }

            var hash = strongHash.ComputeHash(buffer, offset, this.blockSize);
            return sameWeakHash.Find(hashData => hashData.StrongHash.AsSpan().SequenceEqual(hash));
        }

        /// <summary>
        /// Sends the copy range not sent yet, if any.
        /// </summary>
        private void SendCopy()
        {
            if (this.firstCopyBlock >= 0)
            {
                this.CommunicationStream.SendPackage(new CopyFileChunkPackage(this.firstCopyBlock, this.lastCopyBlock));
                this.firstCopyBlock = -1;
            }
        }

        /// <summary>
        /// Sends the bytes gathered for writing, if any, and empties the gathering stream.
        /// </summary>
        private void SendWritten(MemoryStream written)
        {
            if (written.Length > 0)
            {
                var data = written.ToArray();
                this.CommunicationStream.SendPackage(this.CompressPackages ? (DataPackage)new DeflatedWriteFileChunkPackage(data) : new WriteFileChunkPackage(data));
                written.SetLength(0);
            }
        }

        public override string PhaseToString(uint phase)
        {
            return ((Phase)phase).ToString();
        }
    }
}
