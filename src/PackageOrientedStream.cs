/*
 * Wraps a byte stream to exchange protocol packages. Reads return RawPackage objects built from
 * the stream, and sends turn a package into bytes and write them. Each send has a blocking form
 * and a Begin form. A typed DataPackage goes through GetRawPackage, then GetBytesToSend, then the
 * virtual raw write, which a subclass can override. Every Begin send, including
 * BeginSendProtocolVersion, ends with EndSendPackage, which ends the underlying stream write.
 */
using RSyncLib.DataPackages;
using System.IO;
using System.Diagnostics;
using System;

namespace RSyncLib
{
    public class PackageOrientedStream
    {
        private readonly Stream baseStream;

        // OperationSuccessfulPackage singleton
        protected static readonly OperationSuccessfulPackage OkPackage = new OperationSuccessfulPackage();
        
        private static TraceSource log = new TraceSource("RSyncLib.PackageOrientedStream");

        public PackageOrientedStream(Stream baseStream)
        {
            this.baseStream = baseStream;
        }

        protected Stream BaseStream
        {
            get
            {
                return this.baseStream;
            }
        }

        /// <summary>
        /// Reads one package synchronously, and the RawPackage constructor does the reading from
        /// the stream.
        /// </summary>
        public virtual RawPackage ReadPackage()
        {
            return new RawPackage(this.baseStream);
        }

        public virtual IAsyncResult BeginReadPackage(AsyncCallback callback, object state)
        {
            return RawPackage.BeginRead(this.baseStream, callback, state);
        }

        public virtual RawPackage EndReadPackage(IAsyncResult asyncResult)
        {
            // Expects the result returned by BeginReadPackage, which came from
            // RawPackage.BeginRead.
            return RawPackage.EndBeginRead(asyncResult);
        }

        protected virtual void SendRawData(byte[] data)
        {
            this.baseStream.Write(data, 0, data.Length);
            // Flushing after each write means the bytes of a blocking send have left any stream
            // buffer by the time the method returns.
            this.baseStream.Flush();
        }

        /// <summary>
        /// Unlike SendRawData, this asynchronous path does not flush after the write.
        /// </summary>
        protected virtual IAsyncResult BeginSendRawData(byte[] data, AsyncCallback callback, object state)
        {
            return this.baseStream.BeginWrite(data, 0, data.Length, callback, state);
        }

        protected virtual void EndSendRawData(IAsyncResult asyncResult)
        {
            this.baseStream.EndWrite(asyncResult);
        }

        public IAsyncResult BeginSendProtocolVersion(ushort protocolVersion, AsyncCallback callback, object state)
        {
            // BitConverter uses the host byte order, so on a little-endian machine version 3 goes
            // out as the two bytes 03 00, with no package framing.
            return this.BeginSendRawData(BitConverter.GetBytes(protocolVersion), callback, state);
        }

        public void SendProtocolVersion(ushort protocolVersion)
        {
            this.SendRawData(BitConverter.GetBytes(protocolVersion));            
        }

        public IAsyncResult BeginSendPackage(RawPackage package, AsyncCallback callback, object state)
        {
            return this.BeginSendRawData(package.GetBytesToSend(), callback, state);
        }

        public void SendPackage(RawPackage package)
        {
            this.SendRawData(package.GetBytesToSend());
        }

        /// <summary>
        /// Converts the typed package to its raw form and then uses the RawPackage overload, so the
        /// same byte path serves both overloads.
        /// </summary>
        public virtual IAsyncResult BeginSendPackage(DataPackage package, AsyncCallback callback, object state)
        {
            return this.BeginSendPackage(package.GetRawPackage(), callback, state);
        }

        public virtual void EndSendPackage(IAsyncResult asyncResult)
        {
            this.EndSendRawData(asyncResult);
        }

        public virtual void SendPackage(DataPackage package)
        {
            this.SendPackage(package.GetRawPackage());
        }

        public IAsyncResult BeginSendOk(AsyncCallback callback, object state)
        {
            // Sends the single shared OkPackage instance instead of building a new package on each
            // call.
            return this.BeginSendPackage(PackageOrientedStream.OkPackage, callback, state);
        }

        public void SendOk()
        {
            this.SendPackage(PackageOrientedStream.OkPackage);
        }

        public IAsyncResult BeginSendError(ErrorCodes code, Guid errorId, AsyncCallback callback, object state)
        {
            // Builds a new ErrorInfoPackage from the code and error id on each call.
            return this.BeginSendPackage(new ErrorInfoPackage(code, errorId), callback, state);
        }

        public void SendError(ErrorCodes code, Guid errorId)
        {
            this.SendPackage(new ErrorInfoPackage(code, errorId));
        }

        public void Close()
        {
            // Flushes before closing so that buffered bytes reach the underlying stream.
            this.BaseStream.Flush();
            this.BaseStream.Close();
        }
    }
}
