using System;
using RSyncLib.DataPackages;
using System.Runtime.Serialization;

namespace RSyncLib.Exceptions
{
  /// <summary>
  /// Is thrown when less data then expected is recieved and the lower levels of the
  /// framework don't realize this and throw a stream ended unexpected at a weird position
  /// </summary>
  /// <remarks>It will usually be the DataPackages operating on a higher level then the lower
  /// level stream operations that throw this Exception, so this exception should not be
  /// used at a low level, but is meant to signalize that we did not recieve the data we
  /// needed to finish the package</remarks>
  [Serializable]
  public class StreamEndedUnexpectedlyException : RSyncProtocolException 
  {
    /// <summary>
    /// Init a StreamEndedUnexpectedlyException
    /// </summary>
    public StreamEndedUnexpectedlyException()
      : base("The stream's end was reached before all expected data was read")
    {
    }

    /// <summary>
    /// Init a StreamEndedUnexpectedException with a given message added to the
    /// default message 
    /// </summary>
    /// <param name="addionalMessage">additional message</param>
    public StreamEndedUnexpectedlyException(string addionalMessage)
      : base("The stream's end was reached before all expected data was read." + addionalMessage)
    {
    }

    /// <summary>
    /// Recreate the exception from serialized information
    /// StreamingContext is currently ignored
    /// </summary>
    /// <param name="info"></param>
    protected StreamEndedUnexpectedlyException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
