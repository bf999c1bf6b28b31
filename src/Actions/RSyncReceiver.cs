namespace RSyncLib.Actions
{
    using System;
    using System.IO;
    using RSyncLib.Communications;
    using RSyncLib.Events;

    /// <summary>
    /// rsync receiver pattern beginXXX/endXXX
    /// </summary>
    public class RSyncReceiver
    {
        /// <summary>
        /// start the beginsend async operation
        /// </summary>
        /// <param name="targetStream">the target stream that will be modified</param>
        /// <param name="sourceStream">the stream coming from the network</param>
        /// <param name="communicationStream">the stream used to communicate; please, use the stream provided by the rsyncondemand server object</param>
        /// <param name="callback">the callback used to communicate the end of the computation process</param>
        /// <param name="state">custom object</param>
        /// <param name="eventHandlerMethod">DataReceived event handler eventhandler object</param>
        /// <returns>iasyncresutl</returns>
        public IAsyncResult BeginReceive(Stream targetStream, Stream sourceStream, PackageOrientedStream communicationStream, AsyncCallback callback, object state, EventHandler<DataReceivedEventArgs> eventHandlerMethod)
        {
            // The old copy (sourceStream) is read for checksums and copied blocks; the new file
            // goes to targetStream.
            var worker = new ReceiveAsyncWorker(targetStream, sourceStream, communicationStream, callback, state);
            worker.AllowCompression = this.AllowCompression;
            if (eventHandlerMethod != null)
            {
                // Delegate.Combine keeps any handler already attached; the handler runs on the I/O
                // thread for each write chunk.
                worker.DataReceived = (EventHandler<DataReceivedEventArgs>)Delegate.Combine(worker.DataReceived, eventHandlerMethod);
            }

            // Run sends the checksums at once, so this call blocks until they are sent, and only
            // the later reads are asynchronous.
            worker.Run();
            return worker;
        }

        /// <summary>
        /// begin sending
        /// </summary>
        /// <param name="targetStream">the target stream that will be modified</param>
        /// <param name="sourceStream">the stream coming from the network</param>
        /// <param name="communicationStream">the stream used to communicate; please, use the stream provided by the rsyncondemand server object</param>
        /// <param name="callback">the callback used to communicate the end of the computation process</param>
        /// <param name="state">custom object</param>
        /// <returns>iasyncresutl</returns>
        public IAsyncResult BeginReceive(Stream targetStream, Stream sourceStream, PackageOrientedStream communicationStream, AsyncCallback callback, object state)
        {
            return this.BeginReceive(targetStream, sourceStream, communicationStream, callback, state, null);
        }

        /// <summary>
        /// gets or sets the flag indicating compression feature usage
        /// </summary>
        public bool AllowCompression { get; set; }

        /// <summary>
        /// marks the end of the beginreceive/endreceive pattern
        /// </summary>
        /// <param name="result">iasynrehsult</param>
        public void EndReceive(IAsyncResult result)
        {
            // Only results from this receiver are accepted; a sender result or any other
            // IAsyncResult is refused.
            var worker = result as ReceiveAsyncWorker;
            if (worker == null)
            {
                throw new ArgumentException("IAsyncResult object is not the good candidate");
            }

            // This does not wait for completion; call it from the callback or after
            // AsyncWaitHandle is signalled, or an unfinished result reads as success.
            if (worker.Error != null)
            {
                // The stored exception is thrown again here, so its original stack trace is
                // replaced.
                throw worker.Error;
            }
        }
    }
}
