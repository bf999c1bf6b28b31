using System;

namespace RSyncLib.Events
{
    /// <summary>
    /// Tells how many bytes of the new file came as data rather than copied from the old copy.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        private readonly long bytesReceived;

        public DataReceivedEventArgs(long bytesReceived)
        {
            this.bytesReceived = bytesReceived;
        }

        public long BytesReceived
        {
            get { return this.bytesReceived; }
        }
    }
}
