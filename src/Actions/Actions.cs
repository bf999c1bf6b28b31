/*
 * Runs the receiving side of a block-based file synchronisation as a phase-driven state machine
 * that is also its own IAsyncResult. ProcessProtocol moves the phase chosen in NextPhase into
 * CurrentPhase, hands control to the subclass, and turns any exception into completion with that
 * error. ReceiveAsyncWorker, started by Run, first hashes whole blocks of the old stream and sends
 * the block size, block count and checksum lists. It then reads one package at a time, each read's
 * callback re-entering ProcessProtocol. Each package copies old blocks, writes literal or deflated
 * bytes, or ends the transfer, with a running length kept under MaxFileSize.
 */
namespace RSyncLib.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Threading;
    using RSyncLib.Checksums;
    using RSyncLib.Communications;
    using RSyncLib.DataPackages;
    using RSyncLib.Events;
    using RSyncLib.Exceptions;
    using DataReceivedEventArgs = RSyncLib.Events.DataReceivedEventArgs;

    /// <summary>
    /// Base state machine and completion record: subclasses implement ProcessProtocolInternal, set
    /// NextPhase before queuing their next asynchronous call, and finish through CompleteAction.
    /// </summary>
    internal abstract class AsyncWorker : IAsyncResult
    {
        /// <summary>
        /// Guards the completion flag and the lazily created wait handle together, so a handle is
        /// never created unsignalled after completion has been recorded.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly AsyncCallback callback;
        /// <summary>
        /// Volatile so the unlocked null check in AsyncWaitHandle sees a handle published by
        /// another thread.
        /// </summary>
        private volatile ManualResetEvent manualResetEvent;
        private uint currentPhase;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]            
        private Exception error;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]            
        private PackageOrientedStream communicationStream;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]            
        private bool isCompleted;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]            
        private object state;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]            
        private uint nextPhase;

        public AsyncWorker(PackageOrientedStream communicationStream, AsyncCallback callback, object state)
        {
            this.CommunicationStream = communicationStream;
            this.callback = callback;
            this.SetState(state);
        }

        public Exception Error
        {
            get
            {
                return this.error;
            }
        }

        private void SetError(Exception value)
        {
            this.error = value;
        }

        protected virtual TraceSource Source
        {
            get { return null; }
        }

        protected PackageOrientedStream CommunicationStream
        {
            get
            {
                return this.communicationStream;
            }

            set
            {
                this.communicationStream = value;
            }
        }

        public bool IsCompleted
        {
            get { return this.isCompleted; }
        }

        private void SetIsCompleted(bool value)
        {
            this.isCompleted = value;
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the handle exists,
                // and the inner test stops two racing callers from creating two handles. The
                // initial state comes from IsCompleted, so a caller arriving after completion gets
                // a handle that is already set.
                if (this.manualResetEvent == null)
                {
                    lock (this.syncRoot)
                    {
                        if (this.manualResetEvent == null)
                        {
                            this.manualResetEvent = new ManualResetEvent(this.IsCompleted);
                        }
                    }
                }

                // ReSharper disable InconsistentlySynchronizedField
                return this.manualResetEvent;
                // ReSharper restore InconsistentlySynchronizedField
            }
        }

        public object AsyncState
        {
            get { return this.state; }
        }

        private void SetState(object value)
        {
            this.state = value;
        }

        /// <summary>
        /// Reported as false in every case, even when the work finishes while Run is still
        /// executing.
        /// </summary>
        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public void Run()
        {
            this.ProcessProtocol(null);
        }

        /// <summary>
        /// Used directly by Run and as the AsyncCallback for package reads, so any exception from
        /// the subclass, including one from an End call on a failed read, is stored as Error
        /// instead of escaping on the caller's thread.
        /// </summary>
        protected void ProcessProtocol(IAsyncResult ar)
        {
            // The phase a step selected through NextPhase only takes effect here, so changing
            // NextPhase inside a step does not change the phase that step is running.
            this.SetCurrentPhase(this.NextPhase);
            try
            {
                this.ProcessProtocolInternal(ar);
            }
            catch (Exception ex)
            {
                this.CompleteAction(ex);
            }
        }

        public virtual string PhaseToString(uint phase)
        {
            return phase.ToString();
        }

        /// <summary>
        /// Stores the error (null for success) before marking completion, then signals any existing
        /// wait handle and finally invokes the callback, so a callback that calls EndReceive or
        /// EndSend already sees the final Error.
        /// </summary>
        protected void CompleteAction(Exception error)
        {
            this.SetError(error);
            lock (this.syncRoot)
            {
                this.SetIsCompleted(true);
                if (this.manualResetEvent != null)
                {
                    this.manualResetEvent.Set();
                }
            }

            if (this.Source != null)
            {
                this.Source.TraceInformation(this.Error == null ? "statistique de réception mise à jour" : this.Error.ToString());
            }

            if (this.callback != null)
            {
                this.callback(this);
            }
        }

        protected uint CurrentPhase
        {
            get
            {
                return this.currentPhase;
            }
        }

        private void SetCurrentPhase(uint value)
        {
            // Traces the move from the old to the new phase through PhaseToString, so subclasses
            // that override it get readable names in the log.
            lock (this)
            {
                if (this.Source != null)
                {
                    this.Source.TraceInformation("{0} -> {1}", this.PhaseToString(this.currentPhase), this.PhaseToString(value));
                }

                this.currentPhase = value;
            }
        }

        protected uint NextPhase
        {
            get { return this.nextPhase; }
            set { this.nextPhase = value; }
        }

        protected abstract void ProcessProtocolInternal(IAsyncResult ar);
    }

    internal partial class ReceiveAsyncWorker : AsyncWorker
    {
        /// <summary>
        /// Raised with the byte count of each literal or deflated data package written to the
        /// output; blocks copied from the old stream do not raise it.
        /// </summary>
        public EventHandler<DataReceivedEventArgs> DataReceived;
        private readonly TraceSource traceSource = new TraceSource(typeof(ReceiveAsyncWorker).Name);

        private readonly Stream oldStream;
        private readonly Stream outputStream;
        /// <summary>
        /// Running total of bytes written to the output, reset in the Start phase and compared
        /// against MaxFileSize after every package.
        /// </summary>
        private long currentFileLength;
        /// <summary>
        /// Chosen once in SendChecksums and reused by Copy, so block indexes in copy packages are
        /// read with the same size that was announced to the peer.
        /// </summary>
        private int blockSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long maxFileSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long estimatedFileSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool allowCompression;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int fileBufferSize;

        public ReceiveAsyncWorker(Stream outputStream, Stream oldStream, PackageOrientedStream communicationStream, AsyncCallback callback, object state)
            : base(communicationStream, callback, state)
        {
            // Int64.MaxValue leaves the size limit effectively off, and the 2048-byte buffer
            // bounds each read and write in Pump.
            this.MaxFileSize = Int64.MaxValue;
            this.FileBufferSize = 2048;
            this.outputStream = outputStream;
            this.oldStream = oldStream;

            // The first Run therefore executes the Start phase.
            this.NextPhase = (uint)Phase.Start;
        }

        public long MaxFileSize
        {
            get
            {
                return this.maxFileSize;
            }

            set
            {
                this.maxFileSize = value;
            }
        }

        public long EstimatedFileSize
        {
            get
            {
                return this.estimatedFileSize;
            }

            set
            {
                this.estimatedFileSize = value;
            }
        }

        public bool AllowCompression
        {
            get
            {
                return this.allowCompression;
            }

            set
            {
                this.allowCompression = value;
            }
        }

        public int FileBufferSize
        {
            get
            {
                return this.fileBufferSize;
            }

            set
            {
                this.fileBufferSize = value;
            }
        }

        protected override TraceSource Source
        {
            get
            {
                return this.traceSource;
            }
        }

        private Phase GetCurrentPhase()
        {
            return (Phase)this.CurrentPhase;
        }

        /// <summary>
        /// Only records the phase for the next step; the base class applies it when ProcessProtocol
        /// is next entered.
        /// </summary>
        private void SetCurrentPhase(Phase value)
        {
            this.NextPhase = (uint)value;
        }

        protected override void ProcessProtocolInternal(IAsyncResult ar)
        {
            var currentPhase = this.GetCurrentPhase();

            switch (currentPhase)
            {
                case Phase.Start:
                    //
                    // On envoit le hashdigest du nouveau fichier
                    //
                    this.SendChecksums();

                    //
                    // On envoit les infos comme quoi on va commencer la lecture des packages
                    //
                    this.currentFileLength = 0;
                    // The phase is set before the read is queued, because the read's completion
                    // can call ProcessProtocol at any time after BeginReadPackage.
                    this.SetCurrentPhase(Phase.ReadPackage);
                    this.CommunicationStream.BeginReadPackage(this.ProcessProtocol, this);

                    break;

                case Phase.ReadPackage:
                {
                    // Completes the read started by the previous step; a failure here is caught by
                    // ProcessProtocol and ends the worker with that error.
                    var rawPackage = this.CommunicationStream.EndReadPackage(ar);

                    var packageType = rawPackage.PackageType;
                    switch (packageType)
                    {
                        //
                        // On ecris dans le fichier en recuperant les donnees du fichier d'origine 
                        //
                        case (ushort)PackageTypes.CopyFileChunkPackage:
                            this.currentFileLength += this.Copy(new CopyFileChunkPackage(rawPackage));
                            break;

                        //
                        // On ecris dans le fichier les données fournit par le package
                        //
                        case (ushort)PackageTypes.WriteFileChunkPackage:
                            {
                                var writeFileChunk = new WriteFileChunkPackage(rawPackage);
                                var filesize = this.Write(writeFileChunk);
                                // A literal write carrying no data is taken as the end of the
                                // transfer: the worker completes successfully without reading
                                // another package.
                                if (filesize == 0)
                                {
                                    this.CompleteAction(null);
                                    return;
                                }

                                this.currentFileLength += filesize;

                                if (this.DataReceived != null)
                                {
                                    this.DataReceived(this, new DataReceivedEventArgs(filesize));
                                }

                                break;
                            }

                        case (ushort)PackageTypes.DeflatedWriteFileChunkPackage:
                            // Deflated packages are refused unless AllowCompression was set before
                            // Run, and the thrown exception becomes the worker's Error.
                            if (this.AllowCompression == false)
                            {
                                throw new UnauthorizedFeatureUse("Compression feature disabled");
                            }

                            var filesize2 = this.Write(new DeflatedWriteFileChunkPackage(rawPackage));

                            if (this.DataReceived != null)
                            {
                                this.DataReceived(this, new DataReceivedEventArgs(filesize2));
                            }

                            this.currentFileLength += filesize2;
                            break;

                        //
                        // On termine la mise a jour du package cote receveur
                        //
                        case (ushort)PackageTypes.CancelUploadPackage:
                            this.CompleteAction(null);
                            return;

                        default:
                            throw new WrongPackageTypeException(rawPackage, "");
                    }

                    // Each branch has already checked its own chunk against the remaining budget;
                    // the running total is checked once more before the next read is queued.
                    if (this.currentFileLength <= this.MaxFileSize)
                    {
                        // Only one read is outstanding at a time, because the next package is
                        // requested only after the current one has been fully written.
                        this.CommunicationStream.BeginReadPackage(this.ProcessProtocol, null);
                    }
                    else
                    {
                        throw new RSyncProtocolException("maxfile size reached");
                    }

                    break;
                }
            }
        }

        private void SendChecksums()
        {
            // The size comes from the larger of the old file and the estimated new size, so an
            // empty old stream still gets a block size suited to the incoming file.
            this.blockSize = this.GetBlockSize(Math.Max(this.oldStream.Length, this.EstimatedFileSize));

            // Integer division counts only whole blocks: an old stream of 10000 bytes with
            // 4096-byte blocks yields 2 chunks, and its last 1808 bytes get no checksum.
            var chunkCount = this.oldStream.Length / this.blockSize;

            var buffer = new byte[this.blockSize];
            var list = new List<HashData>();
            // The peer receives the block size, then the block count, then zero or more checksum
            // lists, in that order.
            this.CommunicationStream.SendPackage(new NumberValuePackage(this.blockSize));
            this.CommunicationStream.SendPackage(new NumberValuePackage(chunkCount));
            using (var hasher = new StrongHash())
            {
                for (var chunk = 0; chunk < chunkCount; chunk++)
                {
                    //
                    //	on envoit les checksums de tous les blocks du package
                    // 
                    //	on lit le bloc du fichier 
                    //
                    var offset = 0;
                    {
                        // Read may return fewer bytes than asked, so the loop fills the whole
                        // block; reading starts at the old stream's current position, and a zero
                        // return before the block is full means the stream ended early.
                        while (offset < this.blockSize)
                        {
                            var bytesRead = this.oldStream.Read(buffer, offset, this.blockSize - offset);
                            if (bytesRead == 0)
                            {
                                throw new IOException("incorrect end of file");
                            }

                            offset += bytesRead;
                        }
                    }

                    //
                    //	on calcule ses hashdigest
                    //
                    var weakHash = WeakHash.ComputeHash(buffer);
                    // One StrongHash instance serves every block; each block becomes a HashData
                    // carrying its index, its weak hash and its strong hash.
                    var strongHash = hasher.ComputeHash(buffer);
                    var hashData = new HashData(chunk, weakHash, strongHash);
                    list.Add(hashData);
                    // Checksums go out in batches of 1000 so a large file never builds one huge
                    // package; the remainder is flushed after the loop.
                    if (list.Count >= 1000)
                    {
                        this.CommunicationStream.SendPackage(new ChecksumsListPackage(list));
                        list.Clear();
                    }
                }
            }

            if (list.Count > 0)
            {
                this.CommunicationStream.SendPackage(new ChecksumsListPackage(list));
            }
        }

        private long Copy(CopyFileChunkPackage copyFileChunk)
        {
            // The range covers blocks FirstBlockIndex through LastBlockIndex inclusive: with
            // blockSize 4096, indexes 2 to 4 give offset 8192 and a size of 5*4096 - 8192 = 12288
            // bytes. A last index below the first gives a negative size, which
            // EnsureWithinMaxFileSize rejects.
            var offset = copyFileChunk.FirstBlockIndex * this.blockSize;
            var chunkSize = (copyFileChunk.LastBlockIndex + 1L) * this.blockSize - offset;
            this.EnsureWithinMaxFileSize(chunkSize);
            Pump(this.oldStream, offset, chunkSize, this.outputStream);
            return chunkSize;
        }

        private long Write(WriteFileChunkPackage writeFileChunk)
        {
            var data = writeFileChunk.Data;
            long result = data.Length;
            this.EnsureWithinMaxFileSize(result);
            // The MemoryStream starts at position 0, so Pump does not seek; an empty array copies
            // nothing and returns 0.
            Pump(new MemoryStream(data), 0, result, this.outputStream);
            return result;
        }

        private void EnsureWithinMaxFileSize(long chunkSize)
        {
            // Comparing against MaxFileSize minus the running total, rather than adding chunkSize
            // to it, avoids long overflow when MaxFileSize is Int64.MaxValue.
            if (chunkSize < 0 || chunkSize > this.MaxFileSize - this.currentFileLength)
            {
                throw new RSyncProtocolException("maxfile size reached");
            }
        }

        private long Write(DeflatedWriteFileChunkPackage writeFileChunk)
        {
            var data = writeFileChunk.Data;
            this.EnsureWithinMaxFileSize(writeFileChunk.OriginalChunkSize);
            // The declared original size, not the compressed length, bounds the copy. Decompressed
            // bytes are read until that many have been written. The DeflateStream is created with
            // leaveOpen, so closing it (closeStream true) leaves the MemoryStream open, and a
            // short result raises IOException.
            var result = this.Pump(new MemoryStream(data), 0, writeFileChunk.OriginalChunkSize, this.outputStream, stream => new DeflateStream(stream, CompressionMode.Decompress, true), true);
            if (result != writeFileChunk.OriginalChunkSize)
            {
                throw new IOException("incorrect size fikesize processed");
            }

            return result;
        }

        /// <summary>
        /// Picks the smallest power of two above fileSize / 18000, clamped to 4096 through 524288
        /// bytes, which keeps the block count below about 18000 until the cap is reached.
        /// </summary>
        private int GetBlockSize(long fileSize)
        {
            int blockSize;
            if (fileSize == 0)
            {
                // Reached only when both the old stream and the estimate are empty; no blocks are
                // hashed then, and the largest size is used.
                blockSize = 1 << 19;
            }
            else
            {
                // For example 100,000,000 bytes gives x = 5555, below 8192, so blocks are 8192
                // bytes; a 1,000,000-byte file gives x = 55 and the 4096 minimum.
                var x = fileSize / 18000;
                if (x < (1 << 12))
                {
                    blockSize = 1 << 12;
                }
                else if (x < (1 << 13))
                {
                    blockSize = 1 << 13;
                }
                else if (x < (1 << 14))
                {
                    blockSize = 1 << 14;
                }
                else if (x < (1 << 15))
                {
                    blockSize = 1 << 15;
                }
                else if (x < (1 << 16))
                {
                    blockSize = 1 << 16;
                }
                else if (x < (1 << 17))
                {
                    blockSize = 1 << 17;
                }
                else if (x < (1 << 18))
                {
                    blockSize = 1 << 18;
                }
                else
                {
                    blockSize = 1 << 19;
                }
            }

            return blockSize;
        }

        private void Pump(Stream inputStream, long offset, long chunkSize, Stream outStream)
        {
            // The identity transform with closeStream false leaves the caller's stream open, which
            // matters for oldStream since Copy reuses it for every block.
            var length = this.Pump(inputStream, offset, chunkSize, outStream, stream => stream, false);
            if (length != chunkSize)
            {
                throw new IOException(String.Format("incorrect datasize read in fileblock : {0} vs {1}", length, chunkSize));
            }
        }

        private delegate Stream StreamTransform(Stream stream);

        private long Pump(Stream inputStream, long offset, long chunkSize, Stream outputStream, StreamTransform function, bool closeStream)
        {
            // Seeking acts on the untransformed stream before the transform wraps it, and is
            // skipped when the position already matches, as for a fresh MemoryStream or a copy
            // that starts right where the previous one ended.
            if (inputStream.Position != offset)
            {
                inputStream.Seek(offset, SeekOrigin.Begin);
            }

            //
            // on copie chunkSize octets du fichier lu dans le fichier ecrit
            //
            var remainingBytes = chunkSize;
            var localBuffer = new byte[this.FileBufferSize];
            var stream = function(inputStream);
            long result = 0;
            int bytesRead;
            // Each read asks for at most the remaining byte count, so the loop ends by itself when
            // remainingBytes reaches 0 (a read of count 0 returns 0) and never consumes bytes past
            // the chunk; an earlier 0 means the input ran out.
            while ((bytesRead = stream.Read(localBuffer, 0, (int)Math.Min(localBuffer.Length, remainingBytes))) != 0)
            {
                outputStream.Write(localBuffer, 0, bytesRead);
                result += bytesRead;
                remainingBytes -= bytesRead;
            }

            //
            // on verifie qu'on a bien tous ecrit
            // 
            if (remainingBytes != 0)
            {
                // A short input leaves remainingBytes positive and is reported as an IOException
                // rather than as truncated output.
                throw new IOException("Stream copy wrong length. Remaining : " + remainingBytes);
            }

            if (result != chunkSize)
            {
                throw new IOException(String.Format("returned value {0} different from expected {1} : to correct", remainingBytes, chunkSize));
            }

            // The output is flushed after every chunk, so each package's bytes are pushed to the
            // target before the next package is read.
            outputStream.Flush();
            // Only the deflated path closes here, and it closes the transformed wrapper, never the
            // output stream.
            if (closeStream)
            {
                stream.Close();
                stream.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Gives trace lines the Phase enum names instead of raw numbers.
        /// </summary>
        public override string PhaseToString(uint phase)
        {
            return ((Phase)phase).ToString();
        }
    }
}
