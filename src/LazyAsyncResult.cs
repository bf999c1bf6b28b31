namespace RSyncLib
{
    using System;
    using System.Threading;
    using System.Diagnostics;

    /// <summary>
    /// Completion marker for an asynchronous operation: it only records completion and an exception
    /// and runs the callback; there is no wait handle, so callers must poll IsCompleted or rely on
    /// the callback.
    /// </summary>
    internal class LazyAsyncResult : IAsyncResult
    {
        private readonly object innerAsyncState;
        private readonly AsyncCallback innerCallback;

        /// <summary>
        /// Hidden from the debugger so that inspecting the object shows IsCompleted rather than the
        /// raw field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool completed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception exception;

 

        /// <summary>
        ///     Initializes the state of the <see cref="LazyAsyncResult" /> object to defaults.
        /// </summary>
        /// <param name="asyncCallback">Async Callback<see cref="AsyncCallback" />.</param>
        /// <param name="asyncState">Async State<see cref="object" />.</param>
        public LazyAsyncResult(AsyncCallback asyncCallback, Object asyncState)
        {
            this.innerAsyncState = asyncState;
            this.innerCallback = asyncCallback;
        }

        /// <summary>
        ///     Returns a user-defined object that qualifies or contains information about an
        ///     asynchronous operation.
        /// </summary>
        /// <value>
        ///     A User-Defined <see cref="Object" /> that qualifies or contains
        ///     information about an asynchronous operation.
        /// </value>
        public Object AsyncState
        {
            get
            {
                return this.innerAsyncState;
            }
        }

        /// <summary>
        ///     Returns an <see cref="WaitHandle" />  that is used to wait for an asynchronous operation to complete.
        /// </summary>
        /// <value>
        ///     An <see cref="WaitHandle" /> that is used to wait for an
        ///     asynchronous operation to complete.
        /// </value>
        /// <exception cref="NotSupportedException">When the method always throws this exception.</exception>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // No wait handle is ever created, so code that waits through AsyncWaitHandle fails
                // here; completion is signalled only by IsCompleted and the callback.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        ///     Gets a value that indicates whether the asynchronous operation completed synchronously.
        /// </summary>
        /// <value>
        ///     A <see cref="Boolean" /> that indicates whether the asynchronous
        ///     operation completed synchronously.
        /// </value>
        public Boolean CompletedSynchronously
        {
            get
            {
                // The callback is always queued to the thread pool, so no completion ever happens
                // synchronously.
                return false;
            }
        }

        /// <summary>
        ///     Gets a value that indicates whether the asynchronous operation has completed.
        /// </summary>
        /// <value>
        ///     A <see cref="Boolean" /> that indicates whether the asynchronous operation has completed.
        /// </value>
        public bool IsCompleted
        {
            get
            {
                return this.completed;
            }
        }

        private void SetCompleted(bool value)
        {
            this.completed = value;
        }

        /// <summary>
        ///     Indicates that the asynchronous operation has been completed.
        /// </summary>
        public void Complete()
        {
            // The flag is set before the callback is queued, so the callback already sees
            // IsCompleted as true.
            this.SetCompleted(true);
            
            // With no callback, completion is only visible by reading IsCompleted.
            if (null != this.innerCallback)
            {
                // The callback runs on a thread-pool thread, not on the thread that called
                // Complete, so it must not depend on that caller's thread state.
                ThreadPool.QueueUserWorkItem(this.Invoke);
            }
        }

        /// <summary>
        ///     Gets the exception of <see cref="LazyAsyncResult"/>.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return exception;
            }
            // Only code inside the library records the failure; callers read it after completion.
            internal set
            {
                exception = value;
            }
        }

        /// <summary>
        ///     Invokes user specified Callback procedure once the asynchronous call has completed.
        /// </summary>
        /// <param name="state">A data that one must pass to the <see cref="WaitCallback"  /> method.</param>
        private void Invoke(object state)
        {
            // Passes this result, not the state argument, so the callback gets AsyncState and
            // Exception from it.
            this.innerCallback.Invoke(this);
        }
    }
}
