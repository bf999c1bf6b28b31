namespace RSyncLib.Actions
{
    internal partial class ReceiveAsyncWorker
    {
        /// <summary>
        /// Steps of the receive protocol.
        /// </summary>
        private enum Phase : uint
        {
            Start,
            ReadPackage
        }
    }
}
