namespace RSyncLib.Actions
{
    using System;
    using System.IO;
    using RSyncLib.Checksums;
    using RSyncLib.Communications;

    /// <summary>
    /// rsync pattern osyncmexternalxxx which contains the begin/end pattern
    /// </summary>
    public class RSyncSender
    {
        /// <summary>
        /// begin sending
        /// </summary>
        /// <param name="stream">stream used to synchro the file using the communication stream</param>
        /// <param name="communicationStream">stream used to communicate with the receiver part</param>
        /// <param name="callback">callback method called when the process is over</param>
        /// <param name="state">custom object</param>
        /// <returns>asyncresult object</returns>
        public IAsyncResult BeginSend(Stream stream, PackageOrientedStream communicationStream, AsyncCallback callback, object state)
        {
            var worker = new SenderAsyncWorker(stream, communicationStream, callback, state);
            // Compressed chunks are accepted only if the receiver also set AllowCompression;
            // otherwise the receive fails.
            worker.CompressPackages = this.Compress;
            worker.Run();
            return worker;
        }

        /// <summary>
        /// gets or sets the flag indicating compression feature usage
        /// </summary>
        public bool Compress { get; set; }

        /// <summary>
        /// validate the end pattern beginsend/endxxx
        /// </summary>
        /// <param name="result">the iasyncresult including the computing process</param>
        /// <returns>the 128 bits result of the given process</returns>
        public byte[] EndSend(IAsyncResult result)
        {
            // Only results from this sender are accepted; a receiver result or any other
            // IAsyncResult is refused.
            var worker = result as SenderAsyncWorker;
            if (worker == null)
            {
                throw new ArgumentException("IAsyncResult object is not the good candidate");
            }

            // This does not wait; call it only once the operation has completed, or Md5 may not be
            // set yet.
            if (worker.Error != null)
            {
                throw worker.Error;
            }

            return worker.Md5;
        }
    }
}
